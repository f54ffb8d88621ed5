using System.IO;

namespace OfflineInstaller.Shared
{
    /// <summary>
    /// Installs the main package for the current user.
    /// </summary>
    public class MsixInstaller
    {
        private readonly Logger _logger;
        private readonly SystemUtilities _systemUtilities;

        public MsixInstaller(InstallerContext context, Logger logger)
        {
            _logger = logger;
            _systemUtilities = new SystemUtilities(logger);
        }

        public bool InstallMainApplication(string msixFile)
        {
            _logger.Log("Installing " + Path.GetFileName(msixFile) + ".");
            if (_systemUtilities.RunPowerShell("Add-AppxPackage -Path '" + msixFile + "'") == 0)
                return true;

            _logger.Log("ERROR: Failed to install " + msixFile + ".");
            return false;
        }
    }
}
