/*
 * Registers an Excel automation add-in for the current user at install time. Install runs the base
 * step and then WriteKey, which reads the installed Excel version from the class registry, picks
 * the matching per-user Excel Options key, and adds an OPEN value naming the add-in unless one
 * already holds it. Uninstall, Rollback and Commit only call the base installer, so nothing here
 * removes that value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace HeliumCustomAction
{
    [RunInstaller(true)]
    public class EnableServerAddinAction : Installer
    {
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Install(System.Collections.IDictionary savedState)
        {
            base.Install(savedState);

            // Every exception inside WriteKey is caught and dropped, so installation goes on even
            // if registration fails.
            WriteKey();
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        private void WriteKey()
        {
            try
            {
                RegistryKey registryKey = Registry.ClassesRoot;

                string excelRegKey = String.Empty;
                RegistryKey excelCurVer = registryKey.OpenSubKey("Excel.Application\\CurVer");

                if (excelCurVer != null)
                {
                    excelRegKey = (string)excelCurVer.GetValue(null);
                    excelCurVer.Close();
                }

                string regKey = "SOFTWARE\\Microsoft\\Office\\12.0\\Excel\\Options"; // Default to Office 2007

                // A CurVer value of "Excel.Application.14" splits into three parts, so
                // excelFlavor[2] is "14" and the 14.0 key is chosen; a missing or unlisted version
                // keeps the 12.0 default.
                string[] excelFlavor = (excelRegKey ?? String.Empty).Split('.');
                if (excelFlavor.Length > 2)
                {
                    if (excelFlavor[2] == "11") // 2003
                        regKey = "SOFTWARE\\Microsoft\\Office\\11.0\\Excel\\Options";
                    else if (excelFlavor[2] == "12") // 2007
                        regKey = "SOFTWARE\\Microsoft\\Office\\12.0\\Excel\\Options";
                    else if (excelFlavor[2] == "14") // 2010
                        regKey = "SOFTWARE\\Microsoft\\Office\\14.0\\Excel\\Options";
                    else if (excelFlavor[2] == "15") // 2013
                        regKey = "SOFTWARE\\Microsoft\\Office\\15.0\\Excel\\Options";
                }

                // The key is opened writable because SetValue needs it; if the key does not exist
                // for this user, nothing is written.
                RegistryKey optionsKey = Registry.CurrentUser.OpenSubKey(regKey, true);
            if (optionsKey == null)
                return;

            string[] valuenames = optionsKey.GetValueNames();
            // Counts existing OPEN-prefixed values, and the count becomes the new name's suffix:
            // with OPEN and OPEN1 present it reaches 2 and OPEN2 is written.
            int new_index = 0;
            foreach (string name in valuenames)
            {
                // Checking the length first keeps Substring(0, 4) from throwing on short names.
                if (name.Length < 4)
                    continue;
                if (!((name == "OPEN") || (name.Substring(0, 4) == "OPEN")))
                    continue;

                new_index++;

                // A matching entry under any OPEN name ends the method without writing, so
                // repeated installs add no duplicate.
                if ((string)optionsKey.GetValue(name) == "/A \"HeliumExcelFunctions.Functions\"")
                {
                    optionsKey.Close();
                    return;
                }
            }
            // With no OPEN values yet, the first entry takes the bare name.
            if (new_index == 0)
                optionsKey.SetValue("OPEN", "/A \"HeliumExcelFunctions.Functions\"", RegistryValueKind.String);
            else
                optionsKey.SetValue("OPEN" + new_index, "/A \"HeliumExcelFunctions.Functions\"", RegistryValueKind.String);
            optionsKey.Close();
            }
            catch (Exception)
            {
                // No logging here.
            }
        }

    }
}
