namespace OfflineInstaller.Shared
{
    /// <summary>
    /// The program's start: installs this product and returns the installer's exit code.
    /// </summary>
    public static class Program
    {
        private const string ProductName = "App";

        public static int Main(string[] args)
        {
            return new InstallerCore(new InstallerConfiguration { ProductName = ProductName }).Run(args);
        }
    }
}
