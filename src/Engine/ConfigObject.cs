using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Subclasses of this class act as configuration objects and are saved to disc as
    /// resources.
    /// 
    /// To use this class obtain a resource of the subclassed type by using the
    /// static method Load<ConfigObjectType>("filename"). Retrieved 
    /// resources should be unloaded when finished with by calling
    /// ConfigObject.Unload
    /// </summary>
    /// 
    /// Note! Users have the ability to specify overrides in the streaming assets
    /// folder. Overrides are stored in an XML file. The filename must match the
    /// name of the resource being overridden.
    /// 
    /// Example:
    /// Override the settings stored in Character.asset for the project by
    /// creating the overrides file Character_User.xml in the streaming
    /// assets folder and writing:
    /// 
    /// <user-config>
    ///      <property name="MaxHealth" value="25" />
    /// </user-config>
    /// 
    /// Note the requirements that the name of the property needs to be the
    /// same as the one specified in the configuration object, and that
    /// the type of the value is of a type that the ConfigObject base class
    /// understands how to parse.
    public class ConfigObject : ScriptableObject
    {
        /// <summary>
        /// Loads the resource as Load does; when it is missing, creates an instance with the
        /// type's field defaults.
        /// </summary>
        public static T LoadOrCreate<T>(string filename) where T : ConfigObject
        {
            T config = Load<T>(filename);
            if (config == null)
                config = ScriptableObject.CreateInstance<T>();
            return config;
        }

        public static T Load<T>(string filename) where T : ConfigObject
        {
            // Looks under a Config folder inside Resources, so filename is relative to that folder
            // and has no extension.
            T config = Resources.Load<T>("Config/" + filename);
            // Overrides are applied to the loaded asset in memory every time Load is called.
            if(config != null)
                config.ProcessUserOverrides();

            return config;
        }

        // Call this method when the a resource obtained by the
        // Load method is no longer needed.
        public static void Unload(ConfigObject obj)
        {
            Resources.UnloadAsset(obj);
        }

        /// <summary>
        /// Check for any user overrides in the streaming assets folder.
        /// This allows players to override settings.
        /// </summary>
        protected virtual void ProcessUserOverrides()
        {
            // Override file name comes from the asset's name, so "Character" reads
            // Character_User.xml in streaming assets.
            string userFilename = System.IO.Path.Combine(Application.streamingAssetsPath, name + "_User.xml");
            if (System.IO.File.Exists(userFilename))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTDs are ignored and no resolver is set, so the override file cannot pull in
                // external entities or files.
                readerSettings.DtdProcessing = DtdProcessing.Ignore;
                readerSettings.XmlResolver   = null;

                XDocument xmldoc;
                using (XmlReader reader = XmlReader.Create(userFilename, readerSettings))
                {
                    xmldoc = XDocument.Load(reader);
                }
                // Matches property elements at any depth, not only direct children of the root.
                IEnumerable<XElement> elems = xmldoc.Descendants().Where((e) => (e.Name == "property"));

                foreach (XElement elem in elems)
                {
                    // A property missing its value attribute reaches the parse calls with a null
                    // valAttr and throws for scalar and enum fields.
                    XAttribute nameAttr = elem.Attribute("name");
                    XAttribute valAttr = elem.Attribute("value");
                    
                    // Ensure required attributes are present.
                    if (nameAttr != null)
                    {
                        // Find fields that match the property
                        // name specified.
                        List<FieldInfo> fields = ReflectionUtils.GetAllFields(GetType());
                        // Every field with a matching name is set, so a name found on both a class
                        // and its base is applied to each.
                        for(int numFields = fields.Count, i = 0; i < numFields; i++)
                        {                         
                            if (fields[i].Name == nameAttr.Value)
                            {
                                Type t = fields[i].FieldType;
                                
                                // Update standard variables.
                                if (t == typeof(bool))
                                {                               
                                    BackupValue(fields[i]);
                                    // Integer parsing uses the current culture; float and double
                                    // values are read with the invariant culture, so "1.5" means
                                    // the same on every machine.
                                    fields[i].SetValue(this, Convert.ToBoolean(valAttr.Value));
                                }
                                else if (t == typeof(int))
                                {
                                    BackupValue(fields[i]);
                                    fields[i].SetValue(this, Convert.ToInt32(valAttr.Value));
                                }
                                else if (t == typeof(long))
                                {
                                    BackupValue(fields[i]);
                                    fields[i].SetValue(this, Convert.ToInt64(valAttr.Value));
                                }
                                else if (t == typeof(float))
                                {
                                    BackupValue(fields[i]);
                                    fields[i].SetValue(this, Convert.ToSingle(valAttr.Value, CultureInfo.InvariantCulture));
                                }
                                else if (t == typeof(double))
                                {
                                    BackupValue(fields[i]);
                                    fields[i].SetValue(this, Convert.ToDouble(valAttr.Value, CultureInfo.InvariantCulture));
                                }
                                else if (t == typeof(string))
                                {
                                    BackupValue(fields[i]);
                                    fields[i].SetValue(this, valAttr.Value);
                                }
                                else if (t == typeof(List<string>))
                                {
                                    // List values come from child value elements in document
                                    // order; the value attribute is not read for lists.
                                    BackupValue(fields[i]);
                                    List<string> val = new List<string>();
                                    foreach(XElement child in elem.Elements().Where(x=>x.Name=="value"))
                                    {
                                        val.Add(child.Value);
                                    }
                                    fields[i].SetValue(this, val);
                                }
                                else if (t == typeof(StringArray))
                                {
                                    BackupValue(fields[i]);
                                    // Children are collected first so the StringArray can be sized
                                    // to their count.
                                    List<XElement> children = elem.Elements().Where(x => x.Name == "value").ToList();
                                    StringArray val = new StringArray(children.Count);
                                    for(int numChildren = children.Count, j = 0; j < numChildren; j++)
                                    {
                                        val[j] = children[j].Value;
                                    }
                                    fields[i].SetValue(this, val);
                                }
                                else if (typeof(Enum).IsAssignableFrom(t))
                                {
                                    BackupValue(fields[i]);
                                    // Enum.Parse is case-sensitive and throws on unknown names;
                                    // field types not listed above are silently left unchanged.
                                    fields[i].SetValue(this, Enum.Parse(t, valAttr.Value));
                                }
                            }
                        }
                    }
                }
            }
        }

        private void BackupValue(FieldInfo field)
        {
        }
    }
}
