/*
 * Updates the add-in along two paths. The ClickOnce path checks the deployment for a newer
 * version, installs it by running VSTOInstaller and can restart Excel through a helper program.
 * The community edition path compares the running assembly's version with one read from a URL.
 * InstallUpdateSyncWithInfo starts the ClickOnce path and hands the current deployment to
 * InstallUpdate, which reports outcomes in message boxes and returns whether a restart was
 * launched. CheckForUpdateDue compares the days since the last update check with an UpdateInterval
 * setting.
 */
using System;
using System.Linq;
using System.Deployment.Application;
using System.Windows.Forms;
using System.Reflection;
using System.Configuration;
using System.IO;
using System.Security.Policy;
using System.Security;
using System.Security.Permissions;
using System.Net;
using System.Diagnostics;
using Lanvinia.Helium.Client;


namespace HeliumExcelAddin
{
    class HeliumUpdateInstaller
    {
        public HeliumUpdateInstaller()
        {

        }
        /// <summary>
        /// Only runs when the add-in is network deployed through ClickOnce. A trust that grants
        /// nothing is registered for the updated identity first, and only a forced call goes on to
        /// check and install; otherwise this returns false.
        /// </summary>
        public bool InstallUpdateSyncWithInfo(bool forcedUpdate)
        {
            bool whetherToRestart = false;
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                // The current deployment supplies both the identity of the pending update used for
                // the trust below and the update check itself.
                ApplicationDeployment CurrentDep = ApplicationDeployment.CurrentDeployment;
                ApplicationIdentity ai = new ApplicationIdentity(CurrentDep.UpdatedApplicationFullName);
                // Trust is recorded for the updated application's full name, not the current one,
                // with an empty grant that is persisted, so the new version still gets its rights
                // only through the ordinary trust check.
                PermissionSet ps = new PermissionSet(PermissionState.None);
                ApplicationTrust at = new ApplicationTrust(ai);
                at.DefaultGrantSet = new PolicyStatement(ps);
                at.IsApplicationTrustedToRun = true;
                at.Persist = true;
                ApplicationSecurityManager.UserApplicationTrusts.Add(at);
                if (forcedUpdate == true)
                {
                    whetherToRestart = InstallUpdate(CurrentDep, forcedUpdate);
                }
            }
            // True only when InstallUpdate installed the update with exit code 0 and the user
            // chose to restart, after the restarter was started.
            return whetherToRestart;
        }

        public static bool GetCommunityEditionUpdateAvailability()
        {
            
            using (WebClient webclient = new WebClient())
            {
                // The check URL comes from client preferences, and the response body is read whole
                // and parsed as a version string.
                string community_edition_version_check_url = ClientHelper.Instance.Preferences.GetStringProperty("Helium.Client.CommunityEditionVersionCheckUrl", "");

                Version remoteVersion = null;
                Version currentVersion = null;
                
                try
                {
                    currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                }
                catch
                {
                }

                // Requests go through the system proxy with the signed-in user's default network
                // credentials.
                webclient.Proxy = WebRequest.GetSystemWebProxy();
                webclient.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;                

                // Any failure here, whether in the download or because Version cannot parse the
                // body, returns false, so an unreachable server reads as no update.
                try
                {
                    Stream stream = webclient.OpenRead(community_edition_version_check_url);
                    StreamReader reader = new StreamReader(stream);
                    string content = reader.ReadToEnd();
                    reader.Close();

                    remoteVersion = new Version(content);
                    
                    if (remoteVersion > currentVersion)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        private bool CheckForUpdateDue()
        {
            bool updateIsDue = false;
            int updateInterval;
            // A missing or non-numeric UpdateInterval shows a message, and TryParse leaves
            // updateInterval at 0, so any last check a full day or more old makes an update due.
            string stringUpdateInterval = ConfigurationSettings.AppSettings["UpdateInterval"];
            if (Int32.TryParse(stringUpdateInterval, out updateInterval) == true)
            {
                updateInterval = Convert.ToInt32(stringUpdateInterval);
            }
            else
            {
                MessageBox.Show("Invalid Number for UpdateInterval Settings in app.config");
            }

            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment CurrentDep = ApplicationDeployment.CurrentDeployment;
                // Days counts whole days only: with an interval of 2, a last check 3 days and 5
                // hours ago gives 3 and is due, while 2 days and 23 hours gives 2 and is not.
                if ((DateTime.Now - CurrentDep.TimeOfLastUpdateCheck).Days > updateInterval)
                {
                    updateIsDue = true;
                }
            }
            return updateIsDue;
        }

        private bool InstallUpdate(ApplicationDeployment CurrentDep, bool forcedUpdate)
        {
            bool whetherToRestart = false;
            bool proceedWithUpdate = false;
            Assembly exe = Assembly.GetExecutingAssembly();

            //Get the current path so you can call the restart application with it, if there is a new upgrade
            string fullPath = exe.CodeBase;
            string filename = Path.GetFileName(fullPath);
            // CodeBase is a URI to the executing assembly, so dir is that URI up to and including
            // the last separator, and the restarter is looked for beside the assembly.
            string dir = fullPath.Substring(0, fullPath.Length - filename.Length);

            UpdateCheckInfo CheckInfo = null;

            //Build the URI's for the application restarter. The application restarter does not take file URL's it needs the Assembly Point Format URL to be supplied.
            Uri excelURLobj;

            // Excel's own install folder comes from Application.Path; the restarter later receives
            // this path as a file URI.
            excelURLobj = new System.Uri(HeliumExcelAddin.Globals.ThisAddIn.Application.Path + "\\" + ("EXCEL.EXE"));
            Uri restarterURLObj = new System.Uri(dir + "ApplicationRestarter.exe");            
            
            try
            {
                // Each known failure of the check gets its own message and returns false before
                // CheckInfo is read, so no install starts.
                CheckInfo = CurrentDep.CheckForDetailedUpdate();
            }
            catch (DeploymentDownloadException dde)
            {
                MessageBox.Show("The new version of the application cannot be downloaded at this time. \n\nPlease check your network connection, or try again later. \nError: " + dde.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (InvalidDeploymentException ide)
            {
                MessageBox.Show("Cannot check for a new version of the application." +
                    "The ClickOnce deployment is corrupt. Please redeploy the application and try again.\n" +
                    "Error: " + ide.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (InvalidOperationException ioe)
            {
                MessageBox.Show("This application cannot be updated. It is likely not a ClickOnce application.\nError: " + ioe.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            
            if (CheckInfo.UpdateAvailable==true)
            {
                proceedWithUpdate = true;
                // An optional update asks for OK or Cancel, and Cancel stops the install; a
                // required one only informs the user and goes ahead.
                if (CheckInfo.IsUpdateRequired == false)
                {
                    DialogResult dr = MessageBox.Show("A new version of Helium(" + CheckInfo.AvailableVersion +") is available. Would you like to update the add-in now?",
                        "Update Available", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    if (DialogResult.OK != dr)
                    {
                        proceedWithUpdate = false;
                    }
                }
                else
                {
                    MessageBox.Show("This application has detected a mandatory update from your current " +
                        "version to version " + CheckInfo.MinimumRequiredVersion.ToString() +
                        ". The application will now install the update and restart.",
                        "Update Available", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                if (proceedWithUpdate == true)
                {
                    // VSTOInstaller switches: /I installs from the deployment manifest at the
                    // update location, and /S runs it silently.
                    string arguments = string.Format("/S /I \"{0}\"",
                        CurrentDep.UpdateLocation.ToString());
                    int exitCode = ExecuteVSTOInstaller(arguments);
                    // Exit code 0 is taken as success. Any other code, including -1 when the
                    // installer file is missing, shows the failure message instead.
                    if (exitCode == 0)
                    {
                        DialogResult res = MessageBox.Show("Helium Add-in successfully updated. \nHelium changes will take effect on restart of Excel" + "\n" + "Restart Now", 
                            "Update was successfull", MessageBoxButtons.YesNo);
                        if (res == DialogResult.Yes)
                        {
                            Process p = new Process();
                            // The restarter receives Excel's path as a URI argument and starts
                            // with a hidden window; true is returned as soon as it is launched,
                            // without waiting for it.
                            p.StartInfo.Arguments = excelURLobj.AbsoluteUri;
                            p.StartInfo.FileName = restarterURLObj.AbsoluteUri;

                            //Launch the new version of the Application Restarter splash screen first to inform the user about the new install
                            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                            p.Start();
                            whetherToRestart = true;
                        }                            
                    }
                    else
                    {
                        MessageBox.Show("Update failed: Exit Code (" + exitCode.ToString() + ")", "Update Failed", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            else if (forcedUpdate == true)
            {
                {
                    // Shown only for a forced check that finds no update available.
                    MessageBox.Show("You currently have the latest version of Helium(" + CurrentDep.CurrentVersion + ") installed", "No Update Available", MessageBoxButtons.OK,
                        MessageBoxIcon.Question);
                }
            }
            return whetherToRestart;
        }

        private int ExecuteVSTOInstaller(string arguments)
        {
            // The installer is looked up under Common Program Files in the VSTO 10.0 shared
            // folder; if it is absent, the user is told and -1 is returned without starting
            // anything.
            string installPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            string relativePath = @"Microsoft Shared\VSTO\10.0\VSTOInstaller.exe";
            string fullPath = Path.Combine(installPath, relativePath);

            if (!File.Exists(fullPath))
            {
                MessageBox.Show("The Visual Studio Tools for Office installer was not found.");
                return -1;
            }

            ProcessStartInfo psi = new ProcessStartInfo(fullPath);
            psi.Arguments = arguments;
            psi.Verb = "runas";
            psi.UseShellExecute = false;

            using (Process process = Process.Start(psi))
            {
                // Blocks the calling thread until the installer finishes, so its exit code can be
                // returned to InstallUpdate.
                process.WaitForExit();

                return process.ExitCode;
            }
        }
    }
}
