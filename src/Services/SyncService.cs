/*
 * Copies vault contents between a network folder and a local folder. Three methods pass
 * whole-folder copies to ProcessHelper.RunRobocopy and judge the returned result by its
 * IsSuccessful flag. UploadSpecificFiles instead walks the source tree itself and copies each
 * matching file with File.Copy. Each sync and upload method wraps its whole body in a catch-all
 * that logs the exception and returns false, so callers see only a bool and must read the log for
 * the cause. The class keeps no state beyond its two injected dependencies.
 */
using Microsoft.Extensions.Logging;
using WorkspaceManager.Helpers;

namespace WorkspaceManager.Services;

public class SyncService
{
    private readonly ProcessHelper _processHelper;
    private readonly ILogger<SyncService> _logger;

    public SyncService(ProcessHelper processHelper, ILogger<SyncService> logger)
    {
        _processHelper = processHelper;
        _logger = logger;
    }
    
    /// <summary>
    /// Synchronize from network to local vault
    /// </summary>
    public bool SyncNetworkToLocal(string networkVaultPath, string localVaultPath)
    {
        // Returns true only when the network folder exists, the copy reports success and the local
        // folder afterwards holds at least one file in some subfolder.
        try
        {
            // Validate source exists
            if (!Directory.Exists(networkVaultPath))
            {
                _logger.LogError("Network vault path not found: {Path}", networkVaultPath);
                return false;
            }
            
            // Create local directory if it doesn't exist
            if (!Directory.Exists(localVaultPath))
            {
                // A missing local folder, including any missing parent folders, is created before
                // the copy runs.
                Directory.CreateDirectory(localVaultPath);
                _logger.LogInformation("Created local vault directory: {Path}", localVaultPath);
            }
            
            _logger.LogInformation("Starting sync from network to local:");
            _logger.LogInformation("  Source: {From}", networkVaultPath);
            _logger.LogInformation("  Destination: {To}", localVaultPath);
            
            // Use robocopy for reliable file sync
            var result = _processHelper.RunRobocopy(networkVaultPath, localVaultPath);
            
            _logger.LogInformation("Robocopy exit code: {ExitCode}", result.ExitCode);
            _logger.LogInformation("Robocopy output: {Output}", result.StandardOutput);
            
            // Success is decided by IsSuccessful on the result, not by checking ExitCode here; the
            // raw code is only logged.
            if (!result.IsSuccessful)
            {
                _logger.LogError("Network to local sync failed. Exit code: {Code}, Error: {Error}", 
                    result.ExitCode, result.StandardError);
                return false;
            }
            
            // Verify files were copied
            var fileCount = Directory.GetFiles(localVaultPath, "*.*", SearchOption.AllDirectories).Length;
            _logger.LogInformation("Network to local sync completed. Total files in local vault: {Count}", fileCount);
            
            // A copy that reports success but leaves the local folder empty, e.g. from an empty
            // network vault, is still a failure. The count spans all subfolders and includes files
            // that were already there before this sync.
            if (fileCount == 0)
            {
                _logger.LogWarning("Sync completed but no files found in local vault. Check paths and permissions.");
                return false;
            }
            
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception during network to local sync");
            return false;
        }
    }
    
    /// <summary>
    /// Synchronize from local vault to network vault (upload changes)
    /// </summary>
    public bool SyncLocalToNetwork(string localVaultPath, string networkVaultPath)
    {
        // Unlike the other direction, this method does not create the network folder, does not
        // count files afterwards and passes no exclude pattern.
        try
        {
            // Validate source exists
            if (!Directory.Exists(localVaultPath))
            {
                _logger.LogError("Local vault path not found: {Path}", localVaultPath);
                return false;
            }
            
            _logger.LogInformation("Syncing local to network: {From} -> {To}", localVaultPath, networkVaultPath);
            
            // Use robocopy for reliable file sync
            var result = _processHelper.RunRobocopy(localVaultPath, networkVaultPath);
            
            if (!result.IsSuccessful)
            {
                // On failure only standard error is logged here, not the exit code or the standard
                // output.
                _logger.LogError("Local to network sync failed. Error: {Error}", result.StandardError);
                return false;
            }
            
            _logger.LogInformation("Local to network sync completed successfully");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception during local to network sync");
            return false;
        }
    }
    
    /// <summary>
    /// Upload entire project from local to network (creates directories if needed)
    /// </summary>
    public bool UploadLocalToNetwork(string localVaultPath, string networkVaultPath, string? excludePattern = null)
    {
        // Follows the same flow as SyncLocalToNetwork, but creates the network folder first and
        // forwards excludePattern to RunRobocopy; the default null is passed through unchanged.
        try
        {
            // Validate source exists
            if (!Directory.Exists(localVaultPath))
            {
                _logger.LogError("Local vault path not found: {Path}", localVaultPath);
                return false;
            }
            
            // Create network directory if needed
            if (!Directory.Exists(networkVaultPath))
            {
                // Folder creation has its own catch so the log names the failing path; otherwise
                // the outer catch would return false with only a generic message.
                try
                {
                    Directory.CreateDirectory(networkVaultPath);
                    _logger.LogInformation("Created network vault directory: {Path}", networkVaultPath);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to create network vault directory: {Path}", networkVaultPath);
                    return false;
                }
            }
            
            _logger.LogInformation("Uploading local vault to network:");
            _logger.LogInformation("  Source: {From}", localVaultPath);
            _logger.LogInformation("  Destination: {To}", networkVaultPath);
            
            // Use robocopy to upload all files
            var result = _processHelper.RunRobocopy(localVaultPath, networkVaultPath, excludePattern);
            
            _logger.LogInformation("Robocopy exit code: {ExitCode}", result.ExitCode);
            _logger.LogInformation("Robocopy output: {Output}", result.StandardOutput);
            
            if (!result.IsSuccessful)
            {
                _logger.LogError("Upload failed. Exit code: {Code}, Error: {Error}", 
                    result.ExitCode, result.StandardError);
                return false;
            }
            
            _logger.LogInformation("Upload completed successfully");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception during project upload");
            return false;
        }
    }
    
    /// <summary>
    /// Upload only specific files (for additive updates)
    /// </summary>
    public bool UploadSpecificFiles(string localVaultPath, string networkVaultPath, string filePattern = "*.*")
    {
        // Copies matching files itself rather than through RunRobocopy. It overwrites existing
        // targets and deletes nothing at the destination, so repeated calls only add or replace
        // files.
        try
        {
            // Validate paths
            if (!Directory.Exists(localVaultPath))
            {
                _logger.LogError("Local vault path not found: {Path}", localVaultPath);
                return false;
            }
            
            // Create network directory if needed
            if (!Directory.Exists(networkVaultPath))
            {
                try
                {
                    Directory.CreateDirectory(networkVaultPath);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to create network vault directory");
                    return false;
                }
            }
            
            _logger.LogInformation("Uploading specific files ({Pattern}) from local to network:", filePattern);
            _logger.LogInformation("  Source: {From}", localVaultPath);
            _logger.LogInformation("  Destination: {To}", networkVaultPath);
            
            // Get all files matching pattern
            var files = Directory.GetFiles(localVaultPath, filePattern, SearchOption.AllDirectories);
            
            // Finding no match counts as failure, so false can mean there was nothing to upload as
            // well as an error. The pattern is applied in every subfolder.
            if (files.Length == 0)
            {
                _logger.LogWarning("No files matching pattern '{Pattern}' found in {Path}", filePattern, localVaultPath);
                return false;
            }
            
            _logger.LogInformation("Found {Count} files to upload", files.Length);
            
            // Copy each file, preserving directory structure
            int successCount = 0;
            foreach (var file in files)
            {
                try
                {
                    // Mapping through the relative path keeps the folder layout, e.g. file
                    // L\sub\x.md under source root L becomes sub\x.md and is copied to N\sub\x.md
                    // under network root N.
                    var relativePath = Path.GetRelativePath(localVaultPath, file);
                    var destPath = Path.Combine(networkVaultPath, relativePath);
                    
                    // Ensure destination directory exists
                    var destDir = Path.GetDirectoryName(destPath);
                    // GetDirectoryName yields null only for a root path; for a file below
                    // networkVaultPath it is the subfolder to create before copying.
                    if (destDir != null && !Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }
                    
                    // Copy file (overwrite if exists)
                    File.Copy(file, destPath, overwrite: true);
                    successCount++;
                }
                catch (Exception ex)
                {
                    // A failing file is logged and skipped, so one bad file does not stop the
                    // remaining files from being copied.
                    _logger.LogWarning(ex, "Failed to upload file: {File}", file);
                }
            }
            
            _logger.LogInformation("Uploaded {Success} out of {Total} files", successCount, files.Length);
            // Partial uploads count as success: if 3 of 10 files copy, the method returns true,
            // and it returns false only when all 10 fail.
            return successCount > 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception during selective file upload");
            return false;
        }
    }
}
