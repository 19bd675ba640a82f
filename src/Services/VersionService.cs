/*
 * Tracks a single integer version stored as text in Version.txt inside the network vault folder,
 * reading and writing it through FileHelper. GetCurrentVersion creates the file with 0 when it is
 * absent. IncrementVersion builds on GetCurrentVersion and SetVersion, and -1 is the shared signal
 * for a failed read or increment.
 */
using Microsoft.Extensions.Logging;
using WorkspaceManager.Helpers;

namespace WorkspaceManager.Services;

public class VersionService
{
    private readonly FileHelper _fileHelper;
    private readonly ILogger<VersionService> _logger;
    /// <summary>
    /// The field is not readonly because UpdateNetworkPath can point it at another folder, and
    /// every later read and write uses that new path.
    /// </summary>
    private string _versionFilePath;
    
    public VersionService(FileHelper fileHelper, ILogger<VersionService> logger, string networkVaultPath)
    {
        _fileHelper = fileHelper;
        _logger = logger;
        _versionFilePath = Path.Combine(networkVaultPath, "Version.txt");
    }
    
    /// <summary>
    /// Update the network path for version file
    /// </summary>
    public void UpdateNetworkPath(string networkVaultPath)
    {
        _versionFilePath = Path.Combine(networkVaultPath, "Version.txt");
    }
    
    /// <summary>
    /// Get current version number
    /// </summary>
    public int GetCurrentVersion()
    {
        try
        {
            // A missing file is set to 0, and 0 is returned even if that write fails, because the
            // result of SetVersion is ignored here.
            if (!File.Exists(_versionFilePath))
            {
                _logger.LogInformation("Version file not found, initializing to 0");
                SetVersion(0);
                return 0;
            }
            
            var versionText = _fileHelper.ReadSingleLine(_versionFilePath);
            if (int.TryParse(versionText, out int version))
            {
                _logger.LogDebug("Current version: {Version}", version);
                return version;
            }
            else
            {
                _logger.LogError("Invalid version format in file: {VersionText}", versionText);
                // -1 marks text that does not parse, e.g. a file containing abc, and also any
                // exception, so callers must treat negative values as errors rather than versions.
                return -1;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read current version");
            return -1;
        }
    }
    
    /// <summary>
    /// Set version number
    /// </summary>
    public bool SetVersion(int version)
    {
        try
        {
            _fileHelper.WriteSingleLine(_versionFilePath, version.ToString());
            _logger.LogInformation("Version set to {Version}", version);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to set version");
            return false;
        }
    }
    
    /// <summary>
    /// Increment version and return new version number
    /// </summary>
    public int IncrementVersion()
    {
        try
        {
            var currentVersion = GetCurrentVersion();
            // A failed read stops the increment, so a file that cannot be parsed is never
            // overwritten. If the file holds 7, for example, it is rewritten as 8 and 8 is
            // returned.
            if (currentVersion < 0)
            {
                return -1;
            }
            
            var newVersion = currentVersion + 1;
            // If the write fails, -1 is returned even though the read succeeded, so the caller
            // never receives a version number that was not stored.
            if (SetVersion(newVersion))
            {
                _logger.LogInformation("Version incremented to {Version}", newVersion);
                return newVersion;
            }
            
            return -1;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to increment version");
            return -1;
        }
    }
}
