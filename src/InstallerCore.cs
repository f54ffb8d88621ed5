/*
 * Runs an offline install from start to finish and returns 0 or 1 as a process exit code. It
 * builds an InstallerContext from the entry assembly's folder and the app settings. It then
 * creates a logger, a validator and two installers that all share that context, and runs
 * validation, prerequisites and the MSIX install in that order. A first argument of
 * "--install-prerequisites" switches to a separate mode that only checks administrator rights and
 * files and then installs prerequisites. InitializeContext must succeed before
 * InitializeComponents runs, because every component is built from _context.
 */
using System;
using System.IO;
using System.Reflection;

namespace OfflineInstaller.Shared
{
    public class InstallerCore
    {
        private readonly InstallerConfiguration _configuration;
        /// <summary>
        /// _context and _logger stay null until initialization has run, which is why the catch in
        /// Run checks _logger before using it.
        /// </summary>
        private InstallerContext _context;
        private Logger _logger;
        private SystemUtilities _systemUtilities;
        private InstallerValidator _validator;
        private PrerequisitesInstaller _prerequisitesInstaller;
        private MsixInstaller _msixInstaller;

        public InstallerCore(InstallerConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// The first step that reports false ends the run with 1, and no later step runs. An
        /// exception from any step is caught here and also gives 1, so 0 comes back only when every
        /// step succeeds.
        /// </summary>
        public int Run(string[] args)
        {
            try
            {
                if (!InitializeContext())
                    return 1;

                InitializeComponents();

                // Only the first argument is compared, exactly and case-sensitively. This mode
                // skips environment validation and the MSIX path checks.
                if (args.Length > 0 && args[0] == "--install-prerequisites")
                {
                    _logger.Log("Running in elevated prerequisites installation mode.");

                    if (!_systemUtilities.IsRunningAsAdministrator())
                    {
                        _logger.Log("ERROR: Prerequisites mode requires administrator privileges.");
                        return 1;
                    }

                    if (!_validator.ValidateFiles())
                        return 1;

                    return _prerequisitesInstaller.InstallPrerequisitesInternal() ? 0 : 1;
                }

                if (!_validator.ValidateEnvironment())
                    return 1;

                if (!_validator.ValidateFiles())
                    return 1;

                // The MSIX path is resolved and checked before prerequisites are installed, so a
                // bad path stops the run earlier.
                var msixFile = _validator.ResolveMsixPath(args);
                if (!_validator.ValidateMsixPath(msixFile))
                    return 1;

                if (!_prerequisitesInstaller.InstallPrerequisites())
                    return 1;

                if (!_msixInstaller.InstallMainApplication(msixFile))
                    return 1;

                _logger.Log(_configuration.ProductName + " installation completed successfully.");
                Console.WriteLine();
                Console.WriteLine("Installation completed.");

                return 0;
            }
            catch (Exception ex)
            {
                // _logger is still null if InitializeComponents threw before the logger was built,
                // so the exception can then only go to the console.
                if (_logger != null && _context != null)
                {
                    _logger.Log("FATAL ERROR: " + ex);
                    Console.WriteLine("A fatal error occurred. See log for details: " + _context.LogFile);
                }
                else
                {
                    Console.WriteLine("FATAL ERROR: " + ex);
                }

                return 1;
            }
        }

        private bool InitializeContext()
        {
            try
            {
                // The dependencies folder and the log file are both placed relative to this
                // directory. An exception from this lookup is caught below and returns false.
                var scriptDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                if (string.IsNullOrEmpty(scriptDirectory))
                {
                    Console.WriteLine("ERROR: Could not determine application directory.");
                    return false;
                }

                // With no DependenciesFolder setting and a directory of C:\App, this gives
                // C:\App\Dependencies. An absolute setting replaces the directory, as Path.Combine
                // does.
                var dependenciesFolder = GetConfigValueDirect("DependenciesFolder", "Dependencies");
                var dependenciesDirectory = Path.Combine(scriptDirectory, dependenciesFolder);

                // The name is Install-, the product name, -Offline_, then local date and time to
                // the second. Two runs in the same second get the same file name.
                var timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                var logFileName = "Install-" + _configuration.ProductName + "-Offline_" + timeStamp + ".log";
                var logFile = Path.Combine(scriptDirectory, logFileName);

                // VerboseLogging starts false here, and LoadConfiguration sets the configured
                // value later.
                _context = new InstallerContext
                {
                    ScriptDirectory = scriptDirectory,
                    DependenciesDirectory = dependenciesDirectory,
                    LogFile = logFile,
                    VerboseLogging = false,
                    Configuration = _configuration
                };

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: Failed to initialize environment: " + ex.Message);
                return false;
            }
        }

        private void InitializeComponents()
        {
            _logger = new Logger(_context);
            _systemUtilities = new SystemUtilities(_logger);
            _validator = new InstallerValidator(_context, _logger, _systemUtilities);
            _prerequisitesInstaller = new PrerequisitesInstaller(_context, _logger, _systemUtilities);
            _msixInstaller = new MsixInstaller(_context, _logger);

            _logger.Log("Starting " + _configuration.ProductName + " offline installation. Log: " + _context.LogFile);
            // Loaded before the first verbose line, so that every verbose line follows the configured
            // setting.
            LoadConfiguration();
            _logger.LogVerbose("Script directory: " + _context.ScriptDirectory);
            _logger.LogVerbose("Dependencies directory: " + _context.DependenciesDirectory);
        }

        private void LoadConfiguration()
        {
            try
            {
                // Verbose logging is on unless the setting exists and differs from "true". For
                // example, "True" turns it on, "yes" turns it off, and a missing or empty value
                // turns it on.
                var verboseLogging = GetConfigValueDirect("VerboseLogging", "true");
                _context.VerboseLogging = verboseLogging.Equals("true", StringComparison.OrdinalIgnoreCase);

                // This line is written only when verbose logging has just been enabled.
                _logger.LogVerbose("Configuration loaded successfully.");
            }
            catch (Exception ex)
            {
                // After a failure, verbose logging is turned on, the same as the default.
                _context.VerboseLogging = true;
                Console.WriteLine("Warning: Could not load configuration, using defaults. " + ex.Message);
            }
        }

        /// <summary>
        /// A missing key, an empty value or any exception while reading all return defaultValue, so
        /// an empty value can never be configured.
        /// </summary>
        private string GetConfigValueDirect(string key, string defaultValue)
        {
            try
            {
                var value = System.Configuration.ConfigurationManager.AppSettings[key];
                if (string.IsNullOrEmpty(value))
                    return defaultValue;

                return value;
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
