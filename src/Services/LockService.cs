/*
 * Coordinates exclusive use of a shared vault through one JSON lock file, Lock.json, in the
 * network vault folder. AcquireLock writes a LockInfo record naming user, computer and version,
 * and UpdateHeartbeat rewrites its LastHeartbeat. ReleaseLock or UnlockQuietly deletes the file.
 * Another holder is refused until IsLockStale finds the heartbeat older than the timeout, and then
 * AcquireLock writes over the file. Failures in reading, writing or deleting the file are logged
 * and reported as a false or null return rather than thrown.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using WorkspaceManager.Helpers;
using WorkspaceManager.Models;

namespace WorkspaceManager.Services
{
    public class LockService
    {
        private readonly FileHelper _fileHelper;
        private readonly ILogger<LockService> _logger;
        /// <summary>
        /// Not readonly so that UpdateNetworkPath can point the service at another vault. Later
        /// calls use the new path, and any lock file at the old path is left as it is.
        /// </summary>
        private string _lockFilePath;

        public LockService(FileHelper fileHelper, ILogger<LockService> logger, string networkVaultPath)
        {
            _fileHelper = fileHelper;
            _logger = logger;
            _lockFilePath = Path.Combine(networkVaultPath, "Lock.json");
        }

        public void UpdateNetworkPath(string networkVaultPath)
        {
            _lockFilePath = Path.Combine(networkVaultPath, "Lock.json");
        }

        public bool AcquireLock(string user, string computer, int version)
        {
            try
            {
                // The staleness check here uses a fixed 480-minute timeout whatever the caller's
                // settings hold. A stale lock from anyone, or an unreadable lock file, lets the
                // caller take over.
                if (LockExists() && !IsLockStale(480))
                {
                    _logger.LogWarning("Lock already held by another user");
                    return false;
                }

                // The round-trip format "O" on a UTC time gives an ISO 8601 string ending in Z,
                // which IsLockStale parses back. Start time and heartbeat begin equal.
                var now = DateTime.UtcNow.ToString("O");
                var lockInfo = new LockInfo
                {
                    User = user,
                    Computer = computer,
                    StartTime = now,
                    LastHeartbeat = now,
                    Version = version
                };

                // Writes over whatever file is there, including a stale lock held by someone else.
                _fileHelper.WriteJsonFile(_lockFilePath, lockInfo);

                _logger.LogInformation("Lock acquired by {User} on {Computer}", user, computer);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to acquire lock");
                return false;
            }
        }

        public bool ReleaseLock()
        {
            try
            {
                // Deletes the file without checking who holds it; UnlockQuietly is the path that
                // checks the owner.
                _fileHelper.DeleteFile(_lockFilePath);
                _logger.LogInformation("Lock released");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to release lock");
                return false;
            }
        }

        public LockInfo? GetLock()
        {
            try
            {
                if (!LockExists())
                    return null;

                // A read that throws is logged and also yields null, so callers cannot tell it
                // apart from a missing file.
                return _fileHelper.ReadJsonFile<LockInfo>(_lockFilePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to read lock information");
                return null;
            }
        }

        public bool LockExists()
        {
            return File.Exists(_lockFilePath);
        }

        /// <summary>
        /// A missing lock counts as not stale. An unreadable file or an unparseable heartbeat
        /// counts as stale, so a corrupt file never blocks anyone for good. Example: heartbeat at
        /// 08:00 UTC with a timeout of 480 means stale after 16:00 UTC.
        /// </summary>
        public bool IsLockStale(int timeoutMinutes = 480)
        {
            try
            {
                var lockInfo = GetLock();
                if (lockInfo == null)
                    return LockExists();

                // AssumeUniversal with AdjustToUniversal keeps the parsed time in UTC, so the
                // subtraction against UtcNow below is not shifted by the local offset. A value
                // with no zone marker is taken as UTC.
                if (!DateTime.TryParse(lockInfo.LastHeartbeat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var lastHeartbeat))
                {
                    _logger.LogWarning("Invalid heartbeat timestamp in lock file");
                    return true;
                }

                var staleDuration = DateTime.UtcNow - lastHeartbeat;
                // Strictly greater, so at exactly the timeout the lock is still live.
                return staleDuration.TotalMinutes > timeoutMinutes;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to check if lock is stale");
                // An error counts as not stale, which keeps an existing lock in force and makes
                // AcquireLock refuse.
                return false;
            }
        }

        public bool UpdateHeartbeat()
        {
            try
            {
                var lockInfo = GetLock();
                if (lockInfo == null)
                {
                    _logger.LogWarning("Cannot update heartbeat: no active lock");
                    return false;
                }

                // Read-modify-write: User, Computer, StartTime and Version are kept and only the
                // heartbeat moves. Whoever holds the lock is not checked.
                lockInfo.LastHeartbeat = DateTime.UtcNow.ToString("O");
                _fileHelper.WriteJsonFile(_lockFilePath, lockInfo);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update heartbeat");
                return false;
            }
        }

        public bool UnlockQuietly(string user, string computer)
        {
            try
            {
                var lockInfo = GetLock();
                if (lockInfo == null)
                {
                    _logger.LogInformation("No active lock to release");
                    // No lock counts as success, so unlocking twice still returns true.
                    return true;
                }

                // Ordinal, case-sensitive comparison of both names, so the same user on another
                // computer cannot release the lock here.
                if (lockInfo.User != user || lockInfo.Computer != computer)
                {
                    _logger.LogWarning(
                        "Cannot unlock: lock is held by {LockUser} on {LockComputer}, not by {CurrentUser} on {CurrentComputer}",
                        lockInfo.User, lockInfo.Computer, user, computer);
                    return false;
                }

                return ReleaseLock();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to unlock quietly");
                return false;
            }
        }
    }
}
