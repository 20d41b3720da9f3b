using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Sets fields of loaded game assets from XML in the form the user config overrides use:
    ///
    /// &lt;assets&gt;
    ///     &lt;asset type="LapToolProperties" name="LapTool"&gt;
    ///         &lt;property name="m_active" value="true" /&gt;
    ///     &lt;/asset&gt;
    /// &lt;/assets&gt;
    ///
    /// A property names an instance field of the asset's class or its bases; bool, int, long,
    /// float, double, string and enum fields are read, numbers in the invariant culture.
    /// </summary>
    public static class AssetSerialisation
    {
        /// <summary>
        /// Every property is reported to the helper as set or failed; a property of an asset that
        /// is not found fails.
        /// </summary>
        public static void DeserialiseAsset(string data, LiveLinkDeserialisationHelper helper)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            readerSettings.XmlResolver = null;

            XDocument document;
            using (XmlReader reader = XmlReader.Create(new StringReader(data), readerSettings))
            {
                document = XDocument.Load(reader);
            }

            foreach (XElement assetElement in document.Descendants("asset"))
            {
                XAttribute typeAttr = assetElement.Attribute("type");
                XAttribute nameAttr = assetElement.Attribute("name");
                ScriptableObject asset = (typeAttr != null && nameAttr != null) ? helper.FindAsset(typeAttr.Value, nameAttr.Value) : null;

                foreach (XElement property in assetElement.Elements("property"))
                {
                    helper.OnValueSet(asset != null && SetProperty(asset, property));
                }
            }
        }

        private static bool SetProperty(ScriptableObject asset, XElement property)
        {
            XAttribute nameAttr = property.Attribute("name");
            XAttribute valueAttr = property.Attribute("value");
            if (nameAttr == null || valueAttr == null)
            {
                return false;
            }

            List<FieldInfo> fields = ReflectionUtils.GetAllFields(asset.GetType());
            for (int i = 0; i < fields.Count; ++i)
            {
                if (fields[i].Name != nameAttr.Value)
                {
                    continue;
                }

                object value;
                if (!TryParse(fields[i].FieldType, valueAttr.Value, out value))
                {
                    return false;
                }
                fields[i].SetValue(asset, value);
                return true;
            }
            return false;
        }

        private static bool TryParse(Type type, string text, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string))
                    value = text;
                else if (type == typeof(bool))
                    value = bool.Parse(text);
                else if (type == typeof(int))
                    value = int.Parse(text, CultureInfo.InvariantCulture);
                else if (type == typeof(long))
                    value = long.Parse(text, CultureInfo.InvariantCulture);
                else if (type == typeof(float))
                    value = float.Parse(text, CultureInfo.InvariantCulture);
                else if (type == typeof(double))
                    value = double.Parse(text, CultureInfo.InvariantCulture);
                else if (type.IsEnum)
                    value = Enum.Parse(type, text);
                else
                    return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }
    }
}
