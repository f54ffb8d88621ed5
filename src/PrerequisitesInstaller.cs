using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace OfflineInstaller.Shared
{
    /// <summary>
    /// Provisions the dependency packages, through an elevated copy of the program when it is not
    /// administrator.
    /// </summary>
    public class PrerequisitesInstaller
    {
        private readonly InstallerContext _context;
        private readonly Logger _logger;
        private readonly SystemUtilities _systemUtilities;

        public PrerequisitesInstaller(InstallerContext context, Logger logger, SystemUtilities systemUtilities)
        {
            _context = context;
            _logger = logger;
            _systemUtilities = systemUtilities;
        }

        public bool InstallPrerequisites()
        {
            if (_systemUtilities.IsRunningAsAdministrator())
                return InstallPrerequisitesInternal();

            _logger.Log("Starting an elevated copy to install prerequisites.");
            var startInfo = new ProcessStartInfo(Assembly.GetEntryAssembly().Location, "--install-prerequisites")
            {
                UseShellExecute = true,
                Verb = "runas"
            };
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                        return true;

                    _logger.Log("ERROR: Prerequisites installation failed with exit code " + process.ExitCode + ".");
                    return false;
                }
            }
            catch (Win32Exception ex)
            {
                _logger.Log("ERROR: Elevation was refused: " + ex.Message);
                return false;
            }
        }

        public bool InstallPrerequisitesInternal()
        {
            foreach (var package in InstallerValidator.FindPackages(_context.DependenciesDirectory, InstallerValidator.DependencyPatterns))
            {
                _logger.Log("Installing prerequisite " + Path.GetFileName(package) + ".");
                if (_systemUtilities.RunPowerShell("Add-AppxProvisionedPackage -Online -PackagePath '" + package + "' -SkipLicense") != 0)
                {
                    _logger.Log("ERROR: Failed to install prerequisite " + package + ".");
                    return false;
                }
            }

            _logger.Log("Prerequisites installed.");
            return true;
        }
    }
}
