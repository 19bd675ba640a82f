/*
 * Loads and saves one Settings object as JSON at a fixed path and keeps the last object loaded or
 * saved in memory. After the first successful load, LoadSettings returns that cached object
 * without touching the disk until ResetCache clears it, so changes made to the file in the
 * meantime are not seen. EnsureDefaultSettings writes and caches defaults only when no file
 * exists. ValidateSettings checks the two numeric settings.
 */
using Microsoft.Extensions.Logging;
using WorkspaceManager.Helpers;
using WorkspaceManager.Models;

namespace WorkspaceManager.Services
{
    public class SettingsService
    {
        private readonly FileHelper _fileHelper;
        private readonly ILogger<SettingsService> _logger;
        private readonly string _settingsPath;
        /// <summary>
        /// This same object is handed to callers, so changes they make to it show up in later
        /// LoadSettings calls without any save.
        /// </summary>
        private Settings? _cachedSettings;

        public SettingsService(FileHelper fileHelper, ILogger<SettingsService> logger, string settingsPath)
        {
            _fileHelper = fileHelper;
            _logger = logger;
            _settingsPath = settingsPath;
        }

        public Settings? LoadSettings()
        {
            try
            {
                if (_cachedSettings != null)
                    return _cachedSettings;

                if (!File.Exists(_settingsPath))
                {
                    _logger.LogWarning("Settings file not found: {Path}", _settingsPath);
                    return null;
                }

                var settings = _fileHelper.ReadJsonFile<Settings>(_settingsPath);
                // A null read result is not cached, so the next call tries the file again.
                if (settings != null)
                {
                    _cachedSettings = settings;
                    _logger.LogInformation("Settings loaded successfully");
                }

                return settings;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to load settings");
                return null;
            }
        }

        public bool SaveSettings(Settings settings)
        {
            try
            {
                _fileHelper.WriteJsonFile(_settingsPath, settings);
                // The object is cached only after the write succeeds; a failed write leaves the
                // previous cache in place.
                _cachedSettings = settings;
                _logger.LogInformation("Settings saved successfully");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save settings");
                return false;
            }
        }

        public void ResetCache()
        {
            _cachedSettings = null;
            _logger.LogDebug("Settings cache reset");
        }

        public bool ValidateSettings(Settings settings)
        {
            try
            {
                // Zero and negative values are rejected. The first failing check decides, so at
                // most one error is logged.
                if (settings.LockTimeoutMinutes <= 0)
                {
                    _logger.LogError("LockTimeoutMinutes must be greater than 0");
                    return false;
                }

                if (settings.RefreshIntervalSeconds <= 0)
                {
                    _logger.LogError("RefreshIntervalSeconds must be greater than 0");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error validating settings");
                return false;
            }
        }

        public bool EnsureDefaultSettings()
        {
            try
            {
                // An existing file is kept even if it is empty or invalid, because nothing is read
                // here.
                if (File.Exists(_settingsPath))
                    return true;

                var defaultSettings = new Settings
                {
                    NetworkVault = "",
                    LocalVault = "",
                    LockTimeoutMinutes = 480,
                    RefreshIntervalSeconds = 30
                };

                // Saving also fills the cache, so a following LoadSettings returns these defaults
                // without reading the file.
                return SaveSettings(defaultSettings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to ensure default settings");
                return false;
            }
        }
    }
}
