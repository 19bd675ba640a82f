/*
 * Keeps a plain-text sync history in History.log inside the network vault folder. RecordSync
 * appends one line per sync, and GetHistory and GetRecentHistory read the lines back through
 * FileHelper. Failures are logged and turned into false or an empty list instead of being thrown.
 * UpdateNetworkPath switches the file used by every later call.
 */
using Microsoft.Extensions.Logging;
using WorkspaceManager.Helpers;

namespace WorkspaceManager.Services
{
    public class HistoryService
    {
        private readonly FileHelper _fileHelper;
        private readonly ILogger<HistoryService> _logger;
        /// <summary>
        /// Not readonly, because UpdateNetworkPath replaces it after construction.
        /// </summary>
        private string _historyFilePath;

        public HistoryService(FileHelper fileHelper, ILogger<HistoryService> logger, string networkVaultPath)
        {
            _fileHelper = fileHelper;
            _logger = logger;
            _historyFilePath = Path.Combine(networkVaultPath, "History.log");
        }

        public void UpdateNetworkPath(string networkVaultPath) { _historyFilePath = Path.Combine(networkVaultPath, "History.log"); }

        public bool RecordSync(string user, string computer, int version)
        {
            try
            {
                // One space-separated line: local time to the minute, user, computer, then
                // "Version" and the number.
                var entry = $"{DateTime.Now:yyyy-MM-dd HH:mm} {user} {computer} Version {version}";
                _fileHelper.AppendTextLine(_historyFilePath, entry);
                _logger.LogInformation("Sync recorded in history: {Entry}", entry);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to record sync in history");
                return false;
            }
        }

        public List<string> GetHistory()
        {
            try
            {
                // Returns whatever FileHelper reads from the file. If that throws, the error is
                // logged and an empty list is returned.
                return _fileHelper.ReadTextFile(_historyFilePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to read history");
                return new List<string>();
            }
        }

        public List<string> GetRecentHistory(int count = 10)
        {
            try
            {
                var history = GetHistory();
                return history.TakeLast(count).ToList();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get recent history");
                return new List<string>();
            }
        }
    }
}
