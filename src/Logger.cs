using System;
using System.IO;

namespace OfflineInstaller.Shared
{
    /// <summary>
    /// Writes time-stamped lines to the console and to the run's log file.
    /// </summary>
    public class Logger
    {
        private readonly InstallerContext _context;

        public Logger(InstallerContext context)
        {
            _context = context;
        }

        public void Log(string message)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message;
            Console.WriteLine(line);
            // Opened for each line, so an elevated copy started in the same second can append to
            // the same file.
            File.AppendAllText(_context.LogFile, line + Environment.NewLine);
        }

        public void LogVerbose(string message)
        {
            if (_context.VerboseLogging)
                Log(message);
        }
    }
}
