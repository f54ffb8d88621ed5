using System.IO;
using System.Linq;

namespace OfflineInstaller.Shared
{
    /// <summary>
    /// Checks the system, the dependencies folder and the main package before anything is installed.
    /// </summary>
    public class InstallerValidator
    {
        internal static readonly string[] DependencyPatterns = { "*.appx", "*.msix" };

        private readonly InstallerContext _context;
        private readonly Logger _logger;
        private readonly SystemUtilities _systemUtilities;

        public InstallerValidator(InstallerContext context, Logger logger, SystemUtilities systemUtilities)
        {
            _context = context;
            _logger = logger;
            _systemUtilities = systemUtilities;
        }

        public bool ValidateEnvironment()
        {
            if (_systemUtilities.RunPowerShell("Get-Command Add-AppxPackage") == 0)
                return true;

            _logger.Log("ERROR: This system cannot install MSIX packages (Add-AppxPackage is not available).");
            return false;
        }

        public bool ValidateFiles()
        {
            if (!Directory.Exists(_context.DependenciesDirectory))
            {
                _logger.Log("ERROR: Dependencies folder not found: " + _context.DependenciesDirectory);
                return false;
            }

            foreach (var package in FindPackages(_context.DependenciesDirectory, DependencyPatterns))
                _logger.LogVerbose("Dependency package: " + Path.GetFileName(package));
            return true;
        }

        public string ResolveMsixPath(string[] args)
        {
            if (args.Length > 0)
                return Path.GetFullPath(args[0]);

            return FindPackages(_context.ScriptDirectory, "*.msix", "*.msixbundle").FirstOrDefault();
        }

        public bool ValidateMsixPath(string msixFile)
        {
            if (string.IsNullOrEmpty(msixFile))
            {
                _logger.Log("ERROR: No .msix or .msixbundle package found in " + _context.ScriptDirectory);
                return false;
            }

            if (!File.Exists(msixFile))
            {
                _logger.Log("ERROR: Package not found: " + msixFile);
                return false;
            }

            _logger.Log("Package: " + msixFile);
            return true;
        }

        internal static string[] FindPackages(string directory, params string[] patterns)
        {
            return patterns.SelectMany(pattern => Directory.GetFiles(directory, pattern)).OrderBy(file => file).ToArray();
        }
    }
}
