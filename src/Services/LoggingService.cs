/*
 * Manages a folder of daily text log files named Log_ plus the local date, and creates the folder
 * on construction. It finds today's file, lists all files, returns the last lines of today's file,
 * and deletes files whose last write time is older than a cutoff. It only reads, lists and deletes
 * these files; nothing here writes log lines. Errors are logged and turned into empty lists or
 * zero.
 */
using Microsoft.Extensions.Logging;

namespace WorkspaceManager.Services
{
    public class LoggingService
    {
        private readonly string _logsDirectory;
        private readonly ILogger<LoggingService> _logger;

        public LoggingService(ILogger<LoggingService> logger, string logsDirectory)
        {
            _logger = logger;
            _logsDirectory = logsDirectory;
            // A failure to create the folder is logged, not thrown, so construction still
            // succeeds.
            EnsureLogsDirectoryExists();
        }

        public void EnsureLogsDirectoryExists()
        {
            try
            {
                if (!Directory.Exists(_logsDirectory))
                {
                    Directory.CreateDirectory(_logsDirectory);
                    _logger.LogInformation("Logs directory created: {Path}", _logsDirectory);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to create logs directory: {Path}", _logsDirectory);
            }
        }

        public string GetTodayLogFile()
        {
            // Uses local time, so the file name changes at local midnight, not UTC midnight.
            var fileName = $"Log_{DateTime.Now:yyyy-MM-dd}.txt";
            return Path.Combine(_logsDirectory, fileName);
        }

        public List<string> GetAllLogFiles()
        {
            try
            {
                if (!Directory.Exists(_logsDirectory))
                    return new List<string>();

                // The year-month-day name makes descending string order newest first, because all
                // paths share the same folder prefix.
                return Directory.GetFiles(_logsDirectory, "Log_*.txt")
                    .OrderByDescending(f => f)
                    .ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get log files");
                return new List<string>();
            }
        }

        public List<string> GetRecentLogEntries(int count = 50)
        {
            try
            {
                var todayLogFile = GetTodayLogFile();
                if (!File.Exists(todayLogFile))
                    return new List<string>();

                var lines = File.ReadAllLines(todayLogFile);
                // Reads the whole file, then keeps the tail. A file of 20 lines with count 50
                // gives all 20, and a count of zero or less gives an empty list.
                return lines.TakeLast(count).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to read recent log entries");
                return new List<string>();
            }
        }

        public int ClearOldLogs(int daysToKeep = 30)
        {
            try
            {
                // The local-time cutoff is compared with LastWriteTime, not with the date in the
                // name. With 30, a file last written 31 days ago is deleted and one written 29
                // days ago is kept.
                var cutoffDate = DateTime.Now.AddDays(-daysToKeep);
                var logFiles = GetAllLogFiles();
                int filesDeleted = 0;

                foreach (var logFile in logFiles)
                {
                    var fileInfo = new FileInfo(logFile);
                    if (fileInfo.LastWriteTime < cutoffDate)
                    {
                        File.Delete(logFile);
                        filesDeleted++;
                        _logger.LogDebug("Deleted old log file: {File}", logFile);
                    }
                }

                if (filesDeleted > 0)
                {
                    _logger.LogInformation("Cleared {Count} old log file(s)", filesDeleted);
                }

                return filesDeleted;
            }
            catch (Exception ex)
            {
                // An exception partway through ends the loop and returns 0, even if some files
                // were already deleted.
                _logger.LogError(ex, "Failed to clear old logs");
                return 0;
            }
        }
    }
}
