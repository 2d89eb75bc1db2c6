/*
 * Fixes the Add/Remove Programs icon for a network-deployed (ClickOnce) application on its first
 * run. It reads the product name and icon file from the deployment manifest through
 * ManifestDescription. It then writes the icon path as DisplayIcon on the current user's uninstall
 * entry whose DisplayName equals that product. All failures are silently ignored.
 */
using System;
using System.Linq;
using System.Deployment.Application;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZalroNo.Publish
{
    public class PublishInstallationUtil
    {
        public static void SetAddRemoveProgramsIcon()
        {
            //Resolving more than icon missing for these application. The Add/Remove Programs feature obtains the icon from the Registry key named DisplayIcon by using the following syntax:<drive>:\<full path to the folder where the application is installed>\<application name>.exe
            if (ApplicationDeployment.IsNetworkDeployed && ApplicationDeployment.CurrentDeployment.IsFirstRun)
            {
                try
                {
                    var manifestDescription = GetManifestDescription();
                    if (manifestDescription != null)
                    {
                        // A null IconFile makes Path.Combine throw, which the empty catch absorbs.
                        var iconFile = Path.Combine(Application.StartupPath, manifestDescription.IconFile);
                        if (System.IO.File.Exists(iconFile))
                        {
                            //Iterate the Registry Keys to find the Current App
                            using var keys = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                            // Only entries under the current user are searched, not machine-wide
                            // ones.
                            var names = keys.GetSubKeyNames();

                            foreach (string name in names)
                            {
                                using RegistryKey runKey = keys.OpenSubKey(name, true);
                                var displayName = runKey.GetValue("DisplayName");
                                // An exact, case-sensitive match on the product name. Only the
                                // first matching entry is changed.
                                if (displayName != null && displayName.ToString() == manifestDescription.Product)
                                {
                                    runKey.SetValue("DisplayIcon", iconFile);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }

        private static ManifestDescription GetManifestDescription()
        {
            // Takes the text after the last '/' of the deployment's full name, then the part
            // before the first ','. For example, "…/MyApp.exe, Culture=neutral" yields MyApp.exe,
            // so the manifest looked for is MyApp.exe.manifest in the startup folder. Null is
            // returned when that file does not exist.
            var lastPart = ApplicationDeployment.CurrentDeployment.UpdatedApplicationFullName.Split(new char[] { '/' }).LastOrDefault();
            if (lastPart != null)
            {
                var deployFile = lastPart.Split(new char[] { ',' }).FirstOrDefault();
                if (deployFile != null)
                {
                    var manifestFile = Path.Combine(Application.StartupPath, deployFile + ".manifest");
                    if (File.Exists(manifestFile))
                    {
                        return new ManifestDescription(manifestFile);
                    }
                }
            }
            return null;
        }

    }
}
