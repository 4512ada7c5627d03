using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// The user's preference file: a root element, one element per section and one attribute per
    /// property. A property name "Helium.Client.ServiceEndpointUri" is the attribute
    /// ServiceEndpointUri of the section element Client under the root; every part of the name is
    /// matched without regard to case.
    /// </summary>
    public class Preferences
    {
        private readonly string fileName;
        private readonly XDocument document;

        /// <summary>
        /// Folder of the user's preference file and last used data.
        /// </summary>
        public static string UserPreferencesDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanvinia", "Helium");
            }
        }

        /// <summary>
        /// The user's preference file, written from DefaultUserPreferences on the first run.
        /// </summary>
        public static string UserPreferenceFileName
        {
            get { return Path.Combine(UserPreferencesDirectory, "UserPreferences.xml"); }
        }

        /// <summary>
        /// The preference file of the system, beside the user's.
        /// </summary>
        public static string SystemPreferenceFileName
        {
            get { return Path.Combine(UserPreferencesDirectory, "SystemPreferences.xml"); }
        }

        /// <summary>
        /// The preference file written on the first run: every property the client and the add-in
        /// read, with the defaults they pass.
        /// </summary>
        public static string DefaultUserPreferences
        {
            get
            {
                return
@"<Helium>
  <Client ServiceEndpointUri=""net.pipe://localhost/IHeliumService"" ServiceHostExePath="""" ServiceRetryAttempts=""300""
          UniqueClientIdentifier="""" DeleteProcessWhenOutputsRetrieved=""true"" DiscardCancelledProcessOutputs=""true""
          AutoPagingCount=""2147483647"" EnableHeaderRowInserts=""true"" AllowMultipleColumSelection=""true""
          ServerUpdateEndpointUri=""http://localhost:8732/HeliumUpdate"" HelpBaseUri=""http://localhost:8732/HeliumHelp""
          CommunityEditionVersionCheckUrl="""" />
  <Excel MaxSelection=""100000"" DataTypingSampleSize=""50"" InstallerDownloadUrl="""" />
  <Preference CheckForUpdates=""false"" Version="""" UpdateFunction="""" />
</Helium>
";
            }
        }

        /// <summary>
        /// Reads the preference file; a file that does not exist reads as holding no properties.
        /// </summary>
        public Preferences(string fileName)
        {
            this.fileName = fileName;
            document = File.Exists(fileName) ? XDocument.Load(fileName) : new XDocument(new XElement("Helium"));
        }

        /// <summary>
        /// The value of the property, or defaultValue when the file does not hold it.
        /// </summary>
        public string GetStringProperty(string name, string defaultValue = null)
        {
            XAttribute attribute = FindProperty(name, false);
            return attribute == null ? defaultValue : attribute.Value;
        }

        /// <summary>
        /// The property read as a whole number, or defaultValue when it is missing or not a number.
        /// </summary>
        public int GetIntProperty(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetStringProperty(name), out value) ? value : defaultValue;
        }

        /// <summary>
        /// The property read as true or false, or defaultValue when it is missing or neither.
        /// </summary>
        public bool GetBooleanProperty(string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetStringProperty(name), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Sets the property, adding its section and attribute when missing. The file changes only
        /// on SavePreferenceFileChanges.
        /// </summary>
        public void AddPropertyValue(string name, string value)
        {
            FindProperty(name, true).Value = value;
        }

        /// <summary>
        /// Writes the preferences back to the file they were read from.
        /// </summary>
        public void SavePreferenceFileChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            document.Save(fileName);
        }

        /// <summary>
        /// The address the help pages are found under.
        /// </summary>
        public string GetBaseHelpUri()
        {
            return GetStringProperty("Helium.Client.HelpBaseUri", string.Empty);
        }

        private XAttribute FindProperty(string name, bool create)
        {
            // the first part names the root, the last the attribute, those between the sections
            string[] parts = name.Split('.');
            XElement element = document.Root;
            for (int i = 1; i < parts.Length - 1; i++)
            {
                XElement section = element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, parts[i], StringComparison.OrdinalIgnoreCase));
                if (section == null)
                {
                    if (!create)
                    {
                        return null;
                    }
                    section = new XElement(parts[i]);
                    element.Add(section);
                }
                element = section;
            }

            string attributeName = parts[parts.Length - 1];
            XAttribute attribute = element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, attributeName, StringComparison.OrdinalIgnoreCase));
            if (attribute == null && create)
            {
                attribute = new XAttribute(attributeName, string.Empty);
                element.Add(attribute);
            }
            return attribute;
        }
    }
}
