using System;
using System.Diagnostics;

namespace ZalroNo.Publish
{
    public static class ClickOnceToMsiUpdater
    {
        /// <summary>
        /// Ends the Windows Installer processes still running from an update that MsiUpdater.Update
        /// started, so the updated program does not run beside its installer.
        /// </summary>
        public static void KillMsiInstallProcess()
        {
            foreach (Process process in Process.GetProcessesByName("msiexec"))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
