/*
 * Builds Mono registry hives as values.xml files in a scratch folder, runs the installer custom
 * action against them through installutil, and reads back which Excel Options values it wrote.
 * SetValues before Install and GetValues after it both map a hive and key to a folder through
 * KeyFolder, so both sides see the same layout. Each case starts from a new folder, so no hive
 * carries over between installs.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Helium.Tests
{
    /// <summary>
    /// Runs the installer custom action through installutil, with Mono's registry kept in a
    /// scratch folder (HOME for HKCU, MONO_REGISTRY_PATH for HKCR).
    /// </summary>
    public class CustomActionTests
    {
        /// <summary>
        /// The exact value the action is expected to write for the add-in.
        /// </summary>
        private const string AddinValue = "/A \"HeliumExcelFunctions.Functions\"";

        private static string KeyFolder(string home, string hive, string key)
        {
            // CurrentUser lives under HOME/.mono/registry and other hives under HOME/machine, the
            // folder Programs.Start gives as MONO_REGISTRY_PATH.
            string root = hive == "CurrentUser" ? Path.Combine(home, ".mono", "registry", "CurrentUser") : Path.Combine(home, "machine", hive);
            // Keys are stored lower-case with forward slashes, so Excel.Application\CurVer becomes
            // excel.application/curver.
            return Path.Combine(root, key.ToLowerInvariant().Replace('\\', '/'));
        }

        private static void SetValues(string home, string hive, string key, params string[] namesAndValues)
        {
            string dir = KeyFolder(home, hive, key);
            Directory.CreateDirectory(dir);
            var values = new XElement("values");
            // Arguments alternate name and value, so an odd count would index past the end of the
            // array.
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                values.Add(new XElement("value", new XAttribute("name", namesAndValues[i]), new XAttribute("type", "string"), namesAndValues[i + 1]));
            }
            values.Save(Path.Combine(dir, "values.xml"));
        }

        private static ILookup<string, string> GetValues(string home, string key)
        {
            string file = Path.Combine(KeyFolder(home, "CurrentUser", key), "values.xml");
            if (!File.Exists(file))
            {
                // A key that was never created reads as an empty lookup, which lets Assert.Empty
                // prove that nothing was written.
                return new string[0].ToLookup(s => s);
            }
            // Grouping by name keeps duplicates visible, so Single() fails if the same name was
            // written twice.
            return XDocument.Load(file).Root.Elements("value").ToLookup(v => (string)v.Attribute("name"), v => v.Value);
        }

        private static void Install(string home)
        {
            // HOME is passed so that installutil and the action see only this scratch registry;
            // OnAfterInstall in the output shows the install step ran.
            string output = Programs.Run("mono", "/usr/lib/mono/4.5/installutil.exe HeliumCustomAction.dll", home);
            Assert.Contains("OnAfterInstall", output);
        }

        private static string Options(string version) => "SOFTWARE\\Microsoft\\Office\\" + version + "\\Excel\\Options";

        [Fact]
        public void InstallAddsTheNextOpenValueOnce()
        {
            string home = Programs.NewFolder();
            SetValues(home, "ClassesRoot", "Excel.Application\\CurVer", "", "Excel.Application.15");
            SetValues(home, "CurrentUser", Options("15.0"), "OPEN", "/R other.xll", "OPEN1", "/R another.xll");

            // Installing twice must keep OPEN and OPEN1 and add only OPEN2, the first free name,
            // for three values in all; a second copy would raise the count or break Single().
            Install(home);
            Install(home);

            var values = GetValues(home, Options("15.0"));
            Assert.Equal(AddinValue, values["OPEN2"].Single());
            Assert.Equal(3, values.Count);
        }

        [Fact]
        public void OfficeVersionComesFromCurVerAndOptionsMustExist()
        {
            // 2010 is found from CurVer; a first add-in takes the name OPEN
            string home = Programs.NewFolder();
            SetValues(home, "ClassesRoot", "Excel.Application\\CurVer", "", "Excel.Application.14");
            // Options exists for both versions, so the test shows that the action writes only
            // under the one CurVer names.
            SetValues(home, "CurrentUser", Options("14.0"));
            SetValues(home, "CurrentUser", Options("12.0"));
            Install(home);
            Assert.Equal(AddinValue, GetValues(home, Options("14.0"))["OPEN"].Single());
            Assert.Empty(GetValues(home, Options("12.0")));

            // without CurVer, and for a version it does not know, 2007 is assumed
            foreach (string curVer in new[] { null, "Excel.Application.16" })
            {
                home = Programs.NewFolder();
                if (curVer != null)
                {
                    SetValues(home, "ClassesRoot", "Excel.Application\\CurVer", "", curVer);
                }
                // OPEN is already taken here, so the value is expected at OPEN1.
                SetValues(home, "CurrentUser", Options("12.0"), "OPEN", "/R other.xll");
                Install(home);
                Assert.Equal(AddinValue, GetValues(home, Options("12.0"))["OPEN1"].Single());
            }

            // without the Options key nothing is written
            home = Programs.NewFolder();
            SetValues(home, "ClassesRoot", "Excel.Application\\CurVer", "", "Excel.Application.15");
            Install(home);
            // The check is on the folder itself, so even an empty key created by the action would
            // fail it.
            Assert.False(Directory.Exists(KeyFolder(home, "CurrentUser", Options("15.0"))));
        }
    }
}
