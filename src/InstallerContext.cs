namespace OfflineInstaller.Shared
{
    /// <summary>
    /// The paths and settings of one run, shared by the installer's components.
    /// </summary>
    public class InstallerContext
    {
        public string ScriptDirectory { get; set; }
        public string DependenciesDirectory { get; set; }
        public string LogFile { get; set; }
        public bool VerboseLogging { get; set; }
        public InstallerConfiguration Configuration { get; set; }
    }
}
