using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;
using System.Diagnostics;
using System;
using System.IO;
using System.Reflection;

namespace Engine
{
    /// <summary>
    /// The top level manager for the debug system.
    /// Holds a recursive tree of the Entry struct with helper methods for select an entry based on a type.
    /// Also responsible for loading the XML file.
    /// </summary>
    public class DebugEntryManager
    {
        /// <summary>
        /// On follows the parent chain, ForceOn and AllOn always show, and ForceOff never shows.
        /// Off hides unless some ancestor is AllOn, and AllOn also reveals every Off entry beneath
        /// it. Members are parsed from XML by name, so renaming one orphans saved settings.
        /// </summary>
        public enum ShowLogMode
        {
            On,
            ForceOn,
            AllOn,
            Off,
            ForceOff
        }

        /// <summary>
        /// Fields are saved and read by reflection over public instance fields, so field names are
        /// the XML attribute names. Any new field must be a ShowLogMode, a Color or a type
        /// Convert.ChangeType can parse.
        /// </summary>
        public struct EntryOptions
        {
            public ShowLogMode ShowLog;
            public bool ShowHierarchyIndicator;
            public bool ShowTimeStamp;
            public bool ShowPropertyLayout;
            public bool EnforceColor;
            public bool Foldout;
            public Color Color;
        }

        /// <summary>
        /// One node per dot-separated segment of a group path, e.g. "Engine.DebugEntryManager" is
        /// the node DebugEntryManager under Engine under the root.
        /// </summary>
        public class Entry
        {
            public string Name;                 // *The* name of this group, without any prepended names.
            public string FullName;             // The full name of this group, preceded by all ancestors separated with .
            public System.Type RepresentType;   // Any class (not type) with the same name as this group.
            public System.Type MarkedType;      // A represented class that is a component, if there are multiple choose the first.
            public Entry Parent;                // Parent entry.
            public SortedDictionary<string, Entry> Subgroups;   // Child entries.

            public EntryOptions Options;            // Current state of options.
            public EntryOptions DefaultOptions;     // Default state of the options.
            public Color CurrentColor;              // Applies the parent's color if EnforceColor is off.

            /// <summary>
            /// Subgroups stays null until the first child is added, so readers must null-check it.
            /// </summary>
            public Entry(string name, Entry parent)
            {
                Parent = parent;
                Name = name;
                Subgroups = null;               // Create on demand..
            }

            /// <summary>
            /// Adds a new subgroup.
            /// </summary>
            public void AddChild(Entry entry)
            {
                if (null == Subgroups) Subgroups = new SortedDictionary<string, Entry>();    // Create on demand.
                // A child with the same name replaces the existing one rather than throwing.
                Subgroups[entry.Name] = entry;
            }
            /// <summary>
            /// Recursively build the full path name by prepending the parent's path name.
            /// </summary>
            public string CalculateFullName()
            {
                // The root gives an empty full name so its children get bare names: root "All",
                // child "Engine" gives "Engine", and a grandchild gives
                // "Engine.DebugEntryManager".
                if (Parent == null) return string.Empty;

                // Relies on the parent's FullName having been set, so a parent must be initialised
                // before its children.
                return string.IsNullOrEmpty(Parent.FullName) ? Name : Parent.FullName + "." + Name;
            }
            /// <summary>
            /// Computes the Represent and Marked types.
            /// </summary>
            public System.Type ComputeType()
            {
                // Only UnityEngine.Object subclasses become the marked type; plain classes leave
                // it null.
                if (RepresentType != null && RepresentType.IsSubclassOf(typeof(UnityEngine.Object)))
                {
                    return RepresentType;
                }

                return null;
            }
            /// <summary>
            /// Initialises all of the values for this group.
            /// </summary>
            public void Initialise()
            {
                FullName = CalculateFullName();
                // Needs FullName set first. This overload returns null for names it cannot
                // resolve, and an unqualified name is looked up only in the calling assembly and
                // mscorlib.
                RepresentType = System.Type.GetType(FullName);
                MarkedType = ComputeType();

                DefaultOptions.ShowLog = ShowLogMode.On;
                DefaultOptions.Color = new Color(0.8f, 0.8f, 0.8f);
                DefaultOptions.Foldout = false;
                DefaultOptions.ShowHierarchyIndicator = false;
                DefaultOptions.ShowTimeStamp = false;
                DefaultOptions.ShowPropertyLayout = false;
                DefaultOptions.EnforceColor = false;

                // Root should be wide open.
                if (Parent == null)
                {
                    // Root being AllOn means an Off entry only hides once the root itself is set
                    // otherwise.
                    DefaultOptions.ShowLog = ShowLogMode.AllOn;
                    DefaultOptions.Foldout = true;
                }

                // Check if this class is represented, then base our options on the attributes.
                if (RepresentType != null && RepresentType.IsClass)
                {
                    // Inherited attributes count, so a base class's options apply to derived
                    // classes; only the first attribute found is used.
                    object[] attributes = RepresentType.GetCustomAttributes(typeof(DebugLogOptions), true);
                    if (attributes.Length > 0)
                    {
                        DebugLogOptions options = (DebugLogOptions)attributes[0];

                        DefaultOptions.Color = options.FriendlyColor;
                        // An attribute colour is enforced so the class keeps it instead of taking
                        // an ancestor's colour.
                        DefaultOptions.EnforceColor = true;

                        DefaultOptions.ShowLog = options.ShowLog;
                        DefaultOptions.ShowHierarchyIndicator = options.ShowHierarchyIndicator;
                        DefaultOptions.ShowPropertyLayout = options.ShowPropertyLayout;
                        DefaultOptions.ShowTimeStamp = options.ShowTimeStamp;
                    }
                }

                // Struct copy: setters only change Options, and DefaultOptions stays the baseline
                // that saving compares against.
                Options = DefaultOptions;

                // XML takes priority over default options.
                DebugEntryManager.ReadOptionsFromXML(DebugEntryManager.Instance().OptionsXML, this);
                // Colour is resolved after the XML read because the XML may change Color or
                // EnforceColor.
                UpdateColor();
            }

            public void DeletePrefs()
            {
            }

            /// <summary>
            /// Saves this entry to the XML options.
            /// </summary>
            public void Save()
            {
                DebugEntryManager.SaveEntryToXML(DebugEntryManager.Instance().OptionsXML, this);
                DebugEntryManager.Instance().SaveXML(false);
            }
            /// <summary>
            /// Sets the log mode for this class.
            /// </summary>
            public void SetShowLog(ShowLogMode showLog)
            {
                Options.ShowLog = showLog;
            }
            /// <summary>
            /// Sets the timestamp visibility for this class.
            /// </summary>
            public void SetShowTimestamp(bool showTimestamp)
            {
                Options.ShowTimeStamp = showTimestamp;
            }
            /// <summary>
            /// Sets the hierarchy indicator visibility for this class.
            /// </summary>
            public void SetShowHierarchyIndicator(bool showHierarchyIndicator)
            {
                Options.ShowHierarchyIndicator = showHierarchyIndicator;
            }
            /// <summary>
            /// Sets the property layout display visibility for this class.
            /// </summary>
            public void SetShowPropertyLayout(bool showPropertyLayout)
            {
                Options.ShowPropertyLayout = showPropertyLayout;
            }
            /// <summary>
            /// Sets the enforce colour of this class.
            /// </summary>
            public void SetEnforceColor(bool enforceColor)
            {
                // UpdateColor cascades, so descendants that don't enforce their own colour follow
                // this change.
                Options.EnforceColor = enforceColor;
                UpdateColor();
            }
            /// <summary>
            /// Sets the new colour of this class.
            /// </summary>
            public void SetColor(Color color)
            {
                Options.Color = color;
                UpdateColor();
            }
            /// <summary>
            /// Sets the new foldout mode of this group.
            /// </summary>
            public void SetFoldout(bool foldout)
            {
                Options.Foldout = foldout;
            }

            /// <summary>
            /// Returns true if the debug logging should be shown for this entry. Checks against parent logging level.
            /// </summary>
            public bool ShouldShowLog()
            {
                switch (Options.ShowLog)
                {
                    case ShowLogMode.ForceOff:  // Nobody's children can show.
                        return false;
                    case ShowLogMode.ForceOn:   // Ignore parent.
                    case ShowLogMode.AllOn:
                        return true;
                    case ShowLogMode.On:        // Check parent.
                        // Recurses up to the root, so an On entry is hidden by any ancestor that
                        // resolves to hidden.
                        return (Parent == null || Parent.ShouldShowLog());
                    default: // ShowLogMode.Off
                        // Check to see if any ancestors are all on.
                        for (Entry parentEntry = Parent; parentEntry != null; parentEntry = parentEntry.Parent)
                        {
                            if (parentEntry.Options.ShowLog == ShowLogMode.AllOn)
                            {
                                return true;
                            }
                        }

                        return false;
                }
            }

            /// <summary>
            /// Returns true if the hierarchy indicator should be shown for this entry.
            /// </summary>
            public bool ShouldShowHierarchyIndicator()
            {
                return Options.ShowHierarchyIndicator;
            }

            /// <summary>
            /// Returns true if the hierarchy indicator should be shown for any class contained in this entry.
            /// Checks against the parent settings to ensure that parent visibility is respected.
            /// </summary>
            public bool ShouldShowHierarchyIndicatorHerited()
            {
                // Only the immediate parent is checked, not further ancestors.
                return ShouldShowHierarchyIndicator() && (Parent == null || Parent.ShouldShowHierarchyIndicator());
            }

            /// <summary>
            /// Returns true if the timestamp should be included in the output.
            /// </summary>
            public bool ShouldShowTimestamp()
            {
                return Options.ShowTimeStamp;
            }
            /// <summary>
            /// Returns true if the property layout should be shown in the output.
            /// </summary>
            public bool ShouldShowPropertyLayout()
            {
                // Property layout needs a resolved type, so groups with no matching class never
                // show it.
                return (RepresentType != null && Options.ShowPropertyLayout);
            }

            /// <summary>
            /// Updates this entry's color based on its parent, as well as its subgroups.
            /// </summary>
            public void UpdateColor()
            {
                // Find the first ancestor that holds this color.
                Entry colorHolder = this;
                // Walks up to the nearest entry that enforces colour, falling back to the root's
                // colour. E.g. root grey, child enforcing red, and a non-enforcing grandchild: the
                // grandchild gets red.
                while (!colorHolder.Options.EnforceColor && colorHolder.Parent != null)
                {
                    colorHolder = colorHolder.Parent;
                }

                CurrentColor = colorHolder.Options.Color;

                // Update subgroups.
                if (Subgroups != null)
                {
                    // Recurses through the whole subtree, so a colour change costs one visit per
                    // descendant.
                    foreach (var subgroup in Subgroups)
                    {
                        Entry child = subgroup.Value;
                        child.UpdateColor();
                    }
                }
            }

            /// <summary>
            /// Returns the hexadecimal string format for the current color.
            /// </summary>
            public string GetHexadecimalColor()
            {
                return ColorUtils.GetHexCodeString(CurrentColor);
            }

            /// <summary>
            /// Returns the hexadecimal string format for the current color, but desaturated.
            /// </summary>
            public string GetHexadecimalDesaturatedColor()
            {
                // Convert to HSV, desaturate, and convert back to RGB.
                float h, s;
                float v = 0.0f;
                Color.RGBToHSV(CurrentColor, out h, out s, out v);
                // Hue and value are kept and saturation drops to 60%, e.g. s 1.0 becomes 0.6.
                s *= 0.6f;
                Color col = Color.HSVToRGB(h, s, v);

                return ColorUtils.GetHexCodeString(col);
            }
        }

        private bool m_initialised = false;
        private Entry m_rootEntry;
        private static DebugEntryManager s_instance = null;
        private static XmlSerializerNamespaces s_neutralNamespace = new XmlSerializerNamespaces();
        private XDocument m_optionsXml;

        public DebugEntryManager()
        {
            // Must be set before Initialise: creating entries calls Instance(), which would
            // otherwise see null and construct another manager recursively.
            s_instance = this;
            Initialise();
        }

        // Static accessor for the manager.
        public static DebugEntryManager Instance()
        {
            if (s_instance == null)
            {
                s_instance = new DebugEntryManager();
            }
            return s_instance;
        }
        // Returns true if this instance has been initialised.
        public static bool IsInitialised()
        {
            // False before any instance exists, without creating one as Instance() would.
            return s_instance != null && s_instance.m_initialised;
        }

        public bool Initialised
        {
            get { return m_initialised; }
        }
        public Entry RootEntry
        {
            get { return m_rootEntry; }
        }
        public XDocument OptionsXML
        {
            get { return m_optionsXml; }
        }

        /// <summary>
        /// Initialises this manager.
        /// </summary>
        private void Initialise()
        {
            // Init empty xml object.
            InitialiseXML();

            // Try and load a debug options file: the user's, else the default one...
            if (!LoadXML(false))
            {
                LoadXML(true);
            }

            // Create root entry.
            m_rootEntry = AddEntry("All", null);

            // Initialise the entries from the xml.
            InitialiseEntries();

            m_initialised = true;
        }
        
        /// <summary>
        /// Recursive step to get a group entry based on it's path.
        /// </summary>
        public Entry GetGroupEntryRecursive(string[] splitDebugGroups, int currentIndex, Entry parent)
        {
            Entry entry = null;
            // Missing segments are created on the way down, so a lookup never returns null but
            // grows the tree. "A..B" makes a child named with an empty string.
            if (parent.Subgroups != null && parent.Subgroups.ContainsKey(splitDebugGroups[currentIndex]))
            {
                entry = parent.Subgroups[splitDebugGroups[currentIndex]];
            }
            else
            {
                entry = AddEntry(splitDebugGroups[currentIndex], parent);
            }

            // Recursion depth equals the number of path segments; the array must hold at least
            // one.
            if (currentIndex + 1 < splitDebugGroups.Length)
            {
                return GetGroupEntryRecursive(splitDebugGroups, currentIndex + 1, entry);
            }
            else
            {
                return entry;
            }
        }
        /// <summary>
        /// Returns the entry that matches the debug group specified.
        /// </summary>
        public Entry GetGroupEntry(string debugGroup, int stacktraceLevel = 1)
        {
            // Null or empty means the group comes from the calling code's type.
            if (string.IsNullOrEmpty(debugGroup))
            {
                // Assume desired debug group based on callee if one hasn't been specified.
                StackTrace trace = new StackTrace();
                // Frame 0 is this method and frame 1 its caller, so the default of 1 picks the
                // caller's caller. Each extra wrapper layer needs the level raised, and the frame
                // must exist or GetMethod fails on null.
                StackFrame frame = trace.GetFrame(stacktraceLevel + 1);
                // Group is namespace plus type name, and a nested type uses its enclosing type's
                // name. E.g. nested Bar in Engine.Foo gives "Engine.Foo"; with no namespace it
                // gives just "Foo".
                debugGroup = frame.GetMethod().DeclaringType.Namespace;
                if( string.IsNullOrEmpty(debugGroup) )
                {
                    if (frame.GetMethod().DeclaringType.DeclaringType != null) debugGroup = frame.GetMethod().DeclaringType.DeclaringType.Name;
                    else debugGroup = frame.GetMethod().DeclaringType.Name;
                }
                else
                {
                    if (frame.GetMethod().DeclaringType.DeclaringType != null) debugGroup += "." + frame.GetMethod().DeclaringType.DeclaringType.Name;
                    else debugGroup += "." + frame.GetMethod().DeclaringType.Name;
                }
            }
            // Dotted namespaces become several tree levels.
            string[] splitDebugGroups = debugGroup.Split(new char[] { '.' });

            // Recursively iterate to find the path.
            return GetGroupEntryRecursive(splitDebugGroups, 0, m_rootEntry);
        }

        /// <summary>
        /// Returns the entry that matches the specified type.
        /// </summary>
        public Entry GetGroupEntryForType(System.Type type)
        {
            // Root if none was found.
            if (type == null) return m_rootEntry;

            // FullName joins nested types with '+', e.g. "Engine.DebugEntryManager+Entry", so
            // nested types get their own leaf here unlike the stack-based lookup.
            string[] splitDebugGroups = type.FullName.Split(new char[] { '.' });

            // Recursively iterate to find the path.
            return GetGroupEntryRecursive(splitDebugGroups, 0, m_rootEntry);
        }

        /// <summary>
        /// Adds an entry after validating it doesn't exist already.
        /// </summary>
        private Entry AddEntry(string group, Entry parent)
        {
            // Only the root has a null parent.
            Entry newEntry = new Entry(group, parent);

            if (parent != null)
            {
                parent.AddChild(newEntry);
            }

            // Initialising at creation means the options file is read once per entry, when it
            // first appears.
            newEntry.Initialise();
            return newEntry;
        }

        /// <summary>
        /// Iterates and removes all prefs belonging to this debug class.
        /// </summary>
        public void ClearPreferences()
        {
            // Reset to the default xml file.
            LoadXML(true);
            // Initialise below builds a new root, so Entry objects held from before are detached
            // from the tree.
            SaveXML(false);

            // Re-initialise entries with the default xml values.
            Initialise();
        }

        /// <summary>
        /// Initialised the Xml document object.
        /// </summary>
        private void InitialiseXML()
        {
            // An empty prefix mapped to the empty namespace keeps XmlSerializer from writing xmlns
            // declarations.
            s_neutralNamespace.Add(string.Empty, string.Empty);
        }
        /// <summary>
        /// Loads the XML either from the default file, or the modified version in the streaming assets folder.
        /// </summary>
        /// <param name="fromDefault">If true, load from the default XML - which resets all settings.</param>
        public bool LoadXML(bool fromDefault)
        {
            // If the file is missing, m_optionsXml keeps its previous value (null on first load).
            // XDocument.Load throws on malformed XML.
            var xmlPath = Path.Combine(Application.streamingAssetsPath, fromDefault ? "DebugLogFilter.xml" : "DebugLogFilter_User.xml");

            if (File.Exists(xmlPath))
            {
                m_optionsXml = XDocument.Load(xmlPath);
                return true;
            }
            return false;
        }

        public void InitialiseEntries()
        {
        }
        /// <summary>
        /// Iterates through the xml tree and initilises all the class settings.
        /// </summary>
        public void InitialiseEntriesFromXML(XElement xmlElement, Entry parentEntry)
        {
            if (xmlElement == null)
            {
                return;
            }

            // Direct children only; deeper entries are reached by the recursion.
            IEnumerable<XElement> entryElements = xmlElement.Elements("Entry");

            foreach (var entryElement in entryElements)
            {
                var entry = entryElement as XElement;
                var attr = entry.Attribute("name");

                // Initialise.
                Entry newEntry = (parentEntry == null) ? m_rootEntry : AddEntry(attr.Value, parentEntry);

                InitialiseEntriesFromXML(entry, newEntry);
            }
        }

        /// <summary>
        /// Saves the XML either to the default file, or to the user's modified version that Initialise loads first.
        /// </summary>
        public void SaveXML(bool toDefault)
        {
            if (m_optionsXml != null)
            {
                m_optionsXml.Save(Path.Combine(Application.streamingAssetsPath, toDefault ? "DebugLogFilter.xml" : "DebugLogFilter_User.xml"));
            }
        }

        /// <summary>
        /// Saves an entry to the XML options tree.
        /// </summary>
        public static void SaveEntryToXML(XDocument xml, Entry entry)
        {
            // Uses the first Entries element anywhere in the document; with none, nothing is
            // saved.
            XElement xmlEntries = (xml == null) ? null : xml.Descendants("Entries").FirstOrDefault();
            if (xmlEntries != null)
            {
                // Creates any missing ancestor elements along the path too.
                XElement entryElement = FindEntryInXml(xmlEntries, entry, true);

                // Set all fields.
                BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
                var fields = entry.Options.GetType().GetFields(flags);
                foreach (var field in fields)
                {
                    object value = field.GetValue(entry.Options);
                    // Values equal to the defaults have their attribute removed (a null value
                    // deletes it), so only differences are stored.
                    if (value.Equals(field.GetValue(entry.DefaultOptions)))
                    {
                        entryElement.SetAttributeValue(field.Name, null);
                    }
                    else
                    {
                        // Convert Color type to Hex String.
                        if (field.FieldType == typeof(Color))
                            entryElement.SetAttributeValue(field.Name, ColorUtils.GetHexCodeString((Color)value));
                        else entryElement.SetAttributeValue(field.Name, value);
                    }
                }

                // Clean up.
                if (entryElement.LastAttribute == entryElement.FirstAttribute)
                {
                    entryElement.Remove();
                }
            }
        }
        /// <summary>
        /// Reads an entry from an XML tree.
        /// </summary>
        public static void ReadOptionsFromXML(XElement entryElement, ref EntryOptions options)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var fields = options.GetType().GetFields(flags);
            // The struct is boxed once so FieldInfo.SetValue writes into that box. Calling it on
            // the struct itself would change a temporary copy and lose every value.
            object boxedValue = options;

            foreach (var field in fields)
            {
                // Attribute names must match field names exactly, case included.
                XAttribute attr = entryElement.Attribute(field.Name);
                if (attr != null)
                {
                    // Have to do some custom type parsing - Enums and Color are the only ones XML can't handle.
                    if (field.FieldType == typeof(ShowLogMode))
                        field.SetValue(boxedValue, Enum.Parse(typeof(ShowLogMode), attr.Value));
                    else if (field.FieldType == typeof(Color))
                        field.SetValue(boxedValue, ColorUtils.MakeColorRGB(attr.Value));
                    else
                        field.SetValue(boxedValue, Convert.ChangeType(attr.Value, field.FieldType));
                }
            }

            options = (EntryOptions)boxedValue;
        }
        /// <summary>
        /// Reads an options into a Entry from an XML tree.
        /// </summary>
        public static void ReadOptionsFromXML(XDocument xml, Entry entry)
        {
            XElement xmlEntries = (xml == null) ? null : xml.Descendants("Entries").FirstOrDefault();
            if (xmlEntries != null)
            {
                // No create here: an entry absent from the XML keeps its current options.
                XElement entryElement = FindEntryInXml(xmlEntries, entry, false);
                if (entryElement != null)
                {
                    // Passing the field by ref updates the entry's options in place.
                    ReadOptionsFromXML(entryElement, ref entry.Options);
                }
            }
        }

        /// <summary>
        /// Finds an entry in the XML tree.  If create is true it will be created if it does not already exist.
        /// </summary>
        public static XElement FindEntryInXml(XElement rootElement, Entry entry, bool create)
        {
            // Resolves the parent chain first. The XML mirrors the tree as Entries/Entry
            // name="All"/Entry name="Engine", and without create any missing ancestor yields null.
            XElement parentElement = (entry.Parent == null) ? rootElement : FindEntryInXml(rootElement, entry.Parent, create);

            if (parentElement != null)
            {
                IEnumerable<XElement> entryElements = parentElement.Elements("Entry");
                foreach (var entryElement in entryElements)
                {
                    var element = entryElement as XElement;
                    var attr = element.Attribute("name");
                    // Case-sensitive name match; every Entry element needs a name attribute.
                    if (string.Compare(attr.Value, entry.Name) == 0)
                    {
                        return element;
                    }
                }

                if (create)
                {
                    var newEntry = new XElement("Entry", new XAttribute("name", entry.Name));
                    parentElement.Add(newEntry);
                    return newEntry;
                }
            }

            return null;
        }

        /// <summary>
        /// Register the type for debug logging, so it doesn't use the fallback root option.
        /// </summary>
        public void Register(System.Type type)
        {
            // Building the entry ahead of the first log puts the type in the tree with its own
            // options.
            GetGroupEntryForType(type);
        }

        public Color GetDebugLogColor(System.Type type)
        {
            var typeEntry = GetGroupEntryForType(type);
            // Reflects the colour as of the last UpdateColor on this entry or an ancestor.
            return typeEntry.CurrentColor;
        }
    }
}
