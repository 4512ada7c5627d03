using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Utility class to save and load the data the user last typed for a function.
    /// </summary>
    class LastUsedData
    {
        /// <summary>
        /// Loaded on the first Save or Load and kept for the life of the process. Each save
        /// rewrites the whole file from this copy.
        /// </summary>
        static XDocument lastUsedData;        

        /// <summary>
        /// Method to load LastUsedData file into the lastUsedData object.
        /// </summary>
        private static void LoadLastUsedDataFile()
        {
            // Get the file path first.
            string lastUsedDataFile = Path.Combine(Preferences.UserPreferencesDirectory, "LastUsedData.xml");

            // Check whether the file exists.
            if (!File.Exists(lastUsedDataFile))
            {
                // Create an empty xml file.
                File.WriteAllText(lastUsedDataFile, "<helium/>");
            }
            // Load the file into the XML document.
            lastUsedData = XDocument.Parse(File.ReadAllText(lastUsedDataFile));
        }

        /// <summary>
        /// Method to save the last used data for a particular function under the user's preference directory
        /// in the LastUsedData.xml file.
        /// Performs the following steps:
        /// 1. Check whether the lastUsedData is null. If yes, create one.
        /// 2. Check whether the entries exist for this particular funciton. If yes, clear its data. If no, create one.
        /// 3. Add the new data.
        /// 4. Save it to the file.
        /// </summary>
        /// <param name="function">Function for which the data needs to be saved.</param>
        /// <param name="data">Last used data for this function.</param>
        public static void Save(FunctionDto function, HeliumDataDto[] data)
        {
            // If the function is null, simply return.
            if (function == null)
            {
                return;
            }
            // If the last used data file is null, create one.
            if (lastUsedData == null)
            {
                LoadLastUsedDataFile();
            }

            // Entries are keyed by the function's name. A Function element without a name
            // attribute would throw here.
            XElement functionNode = lastUsedData.Descendants("Function").Where(n=> n.Attribute("name").Value == function.Name).FirstOrDefault();

            // If the function node doesn't exist, create a new one.
            if (functionNode == null)
            {
                functionNode = new XElement("Function", new XAttribute("name", function.Name));
                lastUsedData.Root.Add(functionNode);
            }
            // Clearing the old children means a save always replaces the stored inputs and never
            // merges with them.
            functionNode.RemoveNodes();

            // Add the data to the node.
            for (int i = 0; i < data.Length; i++)
            {
                // Entries are written by position, so data[i] pairs with InputParameters[i] and
                // data must not be longer than the parameter list. A null entry still gets a Data
                // element with an empty dataType, so later positions stay aligned.
                XElement dataNode = new XElement("Data",
                    new XAttribute("name", function.InputParameters[i].Name),
                    new XAttribute("dataType", data[i] == null ? "" : data[i].DataType.TypeName)
                );
                if (data[i] != null)
                {
                    dataNode.Add(data[i].Data.Select(d => new XElement("string", d)));
                }
                functionNode.Add(dataNode);
            }
            // Save the LastUsedData file.
            string lastUsedDataFile = Path.Combine(Preferences.UserPreferencesDirectory, "LastUsedData.xml");
            // The whole document is written, including every other function's entries.
            File.WriteAllText(lastUsedDataFile, lastUsedData.ToString());
        }

        /// <summary>
        /// Method to load the Last Used data for the particular function.
        /// Performs the following steps:
        /// 1. Check whether the lastUsedData object is null. If yes, create one.
        /// 2. Look up the element for this particular function. If not present, return.
        /// 3. If present, look up the data for each entry. 
        /// </summary>
        /// <param name="function">Function for which the data needs to be loaded.</param>
        /// <param name="data">Array containing data for each of the input parameter of the given function.</param>
        public static void Load(FunctionDto function, HeliumDataDto[] data)
        {
            // If the function is null, simply return.
            if (function == null)
            {
                return;
            }
            // If the last used data file is null, create one.
            if (lastUsedData == null)
            {
                LoadLastUsedDataFile();
            }

            // Find the entry matching the function.
            XElement functionNode = lastUsedData.Descendants("Function").Where(n => n.Attribute("name").Value == function.Name).FirstOrDefault();

            if (functionNode != null)
            {
                // Check whether the entry has data.
                XElement[] dataNodes = functionNode.Descendants("Data").ToArray();
                // Saved entries are matched to data by position, so data needs at least as many
                // slots as there are stored Data elements.
                for (int i = 0; i < dataNodes.Length; i++)
                {
                    string dataType = dataNodes[i].Attribute("dataType").Value;
                    string paramName = dataNodes[i].Attribute("name").Value;
                    // Only empty slots are filled, so values the caller already set take
                    // precedence over saved ones. Entries saved from null (empty dataType) are
                    // skipped.
                    if (!string.IsNullOrEmpty(dataType) && data[i] == null)
                    {
                        List<string> dataElements = dataNodes[i].Descendants("string").Select(n => n.Value).ToList();
                        // An entry with a type but no strings leaves the slot null rather than
                        // creating empty data.
                        if (dataElements.Count > 0)
                        {
                            data[i] = ClientHelper.Instance.CreateHeliumData( dataType, paramName, dataElements);
                        }
                    }
                }
            }
        }
    }
}
