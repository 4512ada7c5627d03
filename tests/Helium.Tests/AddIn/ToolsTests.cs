using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>The ribbon's type, image and information tools, driven through the Excel host.</summary>
    public class ToolsTests
    {
        private static void Fill(HostSession excel, string column, params string[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                excel.Do("type " + column + (i + 1) + " " + cells[i]);
            }
        }

        /// <summary>The control's line in the ribbon listing.</summary>
        private static string Control(HostSession excel, string name)
        {
            return excel.Do("ribbon").Single(l => l.StartsWith("  " + name + "\t"));
        }

        /// <summary>Answers the modal dialog a click opens: the steps run inside it, then the click must end.</summary>
        private static void Answer(HostSession excel, string click, params string[] steps)
        {
            excel.Send(click);
            foreach (string step in steps)
            {
                excel.Do(step);
            }
            Assert.StartsWith("ok ", excel.Wait(click.Split(' ')[0], out _));
        }

        [Fact]
        public void ChangeTypeTagsTheSelectionMarksTheMenuAndEnablesEdit()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                Fill(excel, "A", "CCO", "C1CCCCC1");
                excel.Do("select A1:A2");
                Assert.Equal("Data type: String", excel.Do("pane")[0]);
                Assert.EndsWith("disabled", Control(excel, "butEdit"));

                excel.Do("menu menuChangeType Smiles");
                Assert.Equal(new[] { "__he__Smiles__0\t=Sheet1!R1C1:R2C1" }, excel.Do("names"));
                Assert.Equal(new[] { "Data type: Smiles", "[1:1] Count Atoms" }, excel.Do("pane"));
                Assert.Equal(new[] { "* Smiles" }, excel.Do("menu menuChangeType").Where(l => l.StartsWith("*")));
                Assert.Equal("  butEdit\tEdit", Control(excel, "butEdit"));

                // Edit opens the service's editor on the cell and writes the edited value back
                excel.Do("select A1");
                Answer(excel, "click butEdit", "dialog", "fill #1 CCCO", "press OK");
                Assert.Equal(new[] { "CCCO", "C1CCCCC1" }, excel.Do("print"));

                excel.Do("select A1:A2");
                excel.Do("menu menuChangeType String");
                Assert.Equal(new[] { "__he__String__1\t=Sheet1!R1C1:R2C1" }, excel.Do("names"));
                Assert.Equal(new[] { "* String" }, excel.Do("menu menuChangeType").Where(l => l.StartsWith("*")));
                Assert.EndsWith("disabled", Control(excel, "butEdit"));
            }
        }

        /// <summary>The key in a printed row's first cell, =HELIUMDATA("key").</summary>
        private static string Key(string row)
        {
            return Regex.Match(row, "^=HELIUMDATA\\(\"(\\w+)\"\\)\t").Groups[1].Value;
        }

        [Fact]
        public void ImagesReplaceSmilesCellsFitTheCellsAndGoAgain()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                Fill(excel, "A", "Structure (Smiles)", "CCO", "C1CCCCC1");
                Fill(excel, "B", "Name", "ethanol", "cyclohexane");
                excel.Do("select A2:A3");
                excel.Do("click butShowImage");

                // each cell keeps a key to its data, held in the workbook's custom XML part; its
                // picture is named after the key and fits the cell (115 high, 165 wide)
                string[] keys = excel.Do("print").Skip(1).Select(Key).ToArray();
                string xml = excel.Do("xml").Single();
                Assert.Contains("<key>" + keys[0] + "</key><value>CCO</value>", xml);
                Assert.Contains("<key>" + keys[1] + "</key><value>C1CCCCC1</value>", xml);
                Assert.Equal(new[] { "Helium" + keys[0] + "\t1,18.5,163,108", "Helium" + keys[1] + "\t1,133.5,163,108" }, excel.Do("shapes"));

                // the Image Visualiser shows the selected columns, the service drawing the structures
                excel.Do("click toggleButton2");
                excel.Do("select A2:B3");
                Assert.Equal(new[] { "Smiles\tString", "image 200x150\tethanol", "image 200x150\tcyclohexane" }, excel.Do("grid"));
                excel.Do("close");
                Assert.Equal("  toggleButton2\tImage Visualiser", Control(excel, "toggleButton2"));

                // wider cells: the pictures keep their 3:2 shape, as high as the cells allow, centred
                excel.Do("size A2 60 40");
                excel.Do("select A2:A3");
                excel.Do("click butResizeImage");
                Assert.Equal(new[] { "Helium" + keys[0] + "\t130.375,16,58,38", "Helium" + keys[1] + "\t74.125,56,170.5,113" }, excel.Do("shapes"));

                // editing a picture's cell changes its data and draws it again under a new key
                excel.Do("select A2");
                Answer(excel, "click butEdit", "fill #1 CCCO", "press OK");
                string key = Key(excel.Do("print")[1]);
                Assert.NotEqual(keys[0], key);
                Assert.Contains("<key>" + key + "</key><value>CCCO</value>", excel.Do("xml").Single());
                Assert.Contains("Helium" + key + "\t", excel.Do("shapes")[1]);

                excel.Do("select A2:A3");
                excel.Do("click butHideImage");
                Assert.Equal(new[] { "Structure (Smiles)\tName", "CCCO\tethanol", "C1CCCCC1\tcyclohexane" }, excel.Do("print"));
                Assert.Empty(excel.Do("shapes"));
                Assert.DoesNotContain("<key>" + keys[1] + "</key>", excel.Do("xml").Single());
            }
        }

        /// <summary>A program in folder/bin that records how it was started, as a browser would be for the address.</summary>
        private static string Recorder(string folder, string address)
        {
            string program = Path.Combine(folder, "bin", address.Replace("://", ":/"));
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            File.WriteAllText(program, "#!/bin/sh\necho \"$0\" >> '" + Path.Combine(folder, "opened") + "'\n");
            Programs.Run("chmod", "+x '" + program + "'");
            return program;
        }

        /// <summary>The addresses opened so far, once the expected count has been opened.</summary>
        private static string[] Opened(string folder, int count)
        {
            string file = Path.Combine(folder, "opened");
            for (int i = 0; i < 100 && (!File.Exists(file) || File.ReadAllLines(file).Length < count); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllLines(file).Select(l => l.Substring(Path.Combine(folder, "bin").Length + 1)).ToArray();
        }

        /// <summary>
        /// Under Mono 6.8 Process.Start with an address looks for a program of that name on the PATH
        /// (it never reaches xdg-open), so a recording program stands at the address in a PATH folder.
        /// </summary>
        [Fact]
        public void AboutHelpPreferencesAndDownloadUpdate()
        {
            string folder = Programs.NewFolder();
            File.WriteAllText(Path.Combine(folder, "version"), "9.9");
            Recorder(folder, "http://help.example/helium/index.htm");
            Recorder(folder, "http://help.example/v2/index.htm");
            Recorder(folder, "http://downloads.example/helium.msi");
            using (var excel = new HostSession(p => p.Replace("http://localhost:8732/HeliumHelp", "http://help.example/helium")
                .Replace("CommunityEditionVersionCheckUrl=\"\"", "CommunityEditionVersionCheckUrl=\"file://" + folder + "/version\""), Path.Combine(folder, "bin")))
            {
                // the version check address answers a newer version than the add-in's
                Assert.Equal("  buttonUpdateAvailable\tDownload Update", Control(excel, "buttonUpdateAvailable"));

                excel.Do("click buttonAbout");
                string about = excel.Do("dialog")[1];
                Assert.StartsWith("Label\tlblInfo\tHelium for Excel\\nVersion: " + AssemblyName.GetAssemblyName(Path.Combine(Programs.Bin, "HeliumExcelAddin.dll")).Version
                    + "\\nServer version: " + excel.Service().GetPublishedVersion() + "\\n", about);
                excel.Do("close");

                excel.Do("click btnHelp");
                Assert.Equal(new[] { "http://help.example/helium/index.htm" }, Opened(folder, 1));

                // the hidden Preferences button, clicked by name: OK saves the file and the add-in reads it again
                Answer(excel, "click buttonPreference", "pick #26 Excel", "fill Excel-InstallerDownloadUrl http://downloads.example/helium.msi",
                    "pick #1 Client", "fill Client-HelpBaseUri http://help.example/v2", "press OK");
                string file = File.ReadAllText(excel.PreferenceFile);
                Assert.Contains("InstallerDownloadUrl=\"http://downloads.example/helium.msi\"", file);
                Assert.Contains("HelpBaseUri=\"http://help.example/v2\"", file);

                excel.Do("click btnHelp");
                Assert.Equal("http://help.example/v2/index.htm", Opened(folder, 2)[1]);
                excel.Do("click buttonUpdateAvailable");
                Assert.Equal(new[] { "http://help.example/helium/index.htm", "http://help.example/v2/index.htm", "http://downloads.example/helium.msi" }, Opened(folder, 3));
            }
        }

        [Fact]
        public void PreferencesDialogIsLaidOutFromTheFileAndWritesBackOnlyOnOk()
        {
            string folder = Programs.NewFolder();
            File.WriteAllText(Path.Combine(folder, "version"), "1.0.0.0");
            using (var excel = new HostSession(p => p.Replace("<Helium>", "<Helium>\n  <Proxy><Server HostName=\"proxy.example\" Port=\"8080\" /></Proxy>")
                .Replace("MaxSelection=", "URLPath=\"x\" MaxSelection=").Replace("UpdateFunction=\"\"", "UpdateFunction=\"\" Flag=\"TRUE\"")
                .Replace("CommunityEditionVersionCheckUrl=\"\"", "CommunityEditionVersionCheckUrl=\"file://" + folder + "/version\"")))
            {
                // an address answering the add-in's own version offers no update
                Assert.EndsWith("hidden", Control(excel, "buttonUpdateAvailable"));

                // sections listed by name; a label per attribute, its name spaced before capitals,
                // a tick box for a true/false value, else a text box; child elements' attributes too
                excel.Send("click buttonPreference");
                string[] dialog = excel.Do("dialog");
                Assert.Contains("ListBox\t#26\tClient\titems: Client|Excel|Preference|Proxy", dialog);
                excel.Do("pick #26 Excel");
                Assert.Equal(new[] { "Label\t#5\tU R L Path", "TextBox\tExcel-URLPath\tx", "Label\t#7\tMax Selection", "TextBox\tExcel-MaxSelection\t100000" },
                    excel.Do("dialog").Skip(5).Take(4));
                excel.Do("pick #1 Proxy");
                Assert.Equal(new[] { "Label\t#5\tServer Host Name", "TextBox\tServer-HostName\tproxy.example", "Label\t#7\tServer Port", "TextBox\tServer-Port\t8080" },
                    excel.Do("dialog").Skip(5));

                // each section's rows start at the top of its box, 30 apart
                excel.Do("pick #1 Preference");
                Assert.Equal(new[] { "Label\t#5\tCheck For Updates", "CheckBox\tPreference-CheckForUpdates\t", "Label\t#7\tVersion", "TextBox\tPreference-Version\t",
                    "Label\t#9\tUpdate Function", "TextBox\tPreference-UpdateFunction\t", "Label\t#11\tFlag", "CheckBox\tPreference-Flag\t\tchecked" }, excel.Do("dialog").Skip(5));
                Assert.Equal(new[] { 30, 60, 90, 120 }, new[] { "CheckForUpdates", "Version", "UpdateFunction", "Flag" }
                    .Select(n => int.Parse(excel.Do("bounds Preference-" + n)[0].Split(',')[1])));
                Assert.EndsWith(" in 475,420", excel.Do("bounds Preference-Flag")[0]);

                // Cancel drops the edits
                excel.Do("press Preference-CheckForUpdates");
                excel.Do("press Cancel");
                Assert.StartsWith("ok ", excel.Wait("click", out _));
                Assert.Contains("CheckForUpdates=\"false\"", File.ReadAllText(excel.PreferenceFile));

                // OK writes every section back, a tick as true or false
                Answer(excel, "click buttonPreference", "pick #26 Preference", "press Preference-CheckForUpdates", "pick #1 Excel", "fill Excel-MaxSelection 500", "press OK");
                string file = File.ReadAllText(excel.PreferenceFile);
                foreach (string value in new[] { "CheckForUpdates=\"true\"", "Flag=\"true\"", "MaxSelection=\"500\"", "URLPath=\"x\"", "HostName=\"proxy.example\"" })
                {
                    Assert.Contains(value, file);
                }
            }
        }

        [Fact]
        public void PreferencesDialogSkipsCommentsAndEditsTheElementItShows()
        {
            using (var excel = new HostSession(p => p.Replace("<Helium>", "<Helium>\n  <!-- proxies -->\n  <Proxy Mode=\"x\"><!-- main --><Server HostName=\"a.example\" /></Proxy>"
                + "\n  <Relay><Server HostName=\"b.example\" /></Relay>")))
            {
                excel.Send("click buttonPreference");
                Assert.Contains("ListBox\t#26\tClient\titems: Client|Excel|Preference|Proxy|Relay", excel.Do("dialog"));
                // a section's child rows go below its own
                excel.Do("pick #26 Proxy");
                Assert.Equal(new[] { 30, 60 }, new[] { "Proxy-Mode", "Server-HostName" }.Select(n => int.Parse(excel.Do("bounds " + n)[0].Split(',')[1])));
                excel.Do("pick #1 Relay");
                excel.Do("fill Server-HostName c.example");
                excel.Do("press OK");
                Assert.StartsWith("ok ", excel.Wait("click", out _));
                var root = System.Xml.Linq.XDocument.Load(excel.PreferenceFile).Root;
                Assert.Equal(new[] { "a.example", "c.example" }, new[] { "Proxy", "Relay" }.Select(n => (string)root.Element(n).Element("Server").Attribute("HostName")));
            }
        }
    }
}
