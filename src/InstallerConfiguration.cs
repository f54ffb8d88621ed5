namespace OfflineInstaller.Shared
{
    /// <summary>
    /// The product's settings that the program hands to the installer.
    /// </summary>
    public class InstallerConfiguration
    {
        public string ProductName { get; set; }
    }
}
