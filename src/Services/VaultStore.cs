/*
 * Keeps the vault entries and the selected vault id in an encrypted file under the user's
 * application-data folder. Load decrypts the file with CryptoHelper and parses the JSON into
 * _data, and Save serializes, encrypts and overwrites the whole file. Until Load runs, reads see
 * an empty store. Setting CurrentVaultId, SetVaults and ImportIfMissing each save at once.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using WorkspaceManager.Helpers;
using WorkspaceManager.Models;

namespace WorkspaceManager.Services;

public class VaultStoreData
{
    [JsonPropertyName("CurrentVaultId")]
    public string? CurrentVaultId { get; set; }

    [JsonPropertyName("Vaults")]
    public List<ProjectInfo> Vaults { get; set; } = new();
}

public class VaultStore
{
    /// <summary>
    /// The same constant is passed to both Encrypt and Decrypt, so changing it leaves an existing
    /// store undecryptable and Load then returns false.
    /// </summary>
    private const string EncryptionPassword = "YOUR-ENCRYPTION-PASSWORD";
    private readonly ILogger<VaultStore> _logger;
    private readonly string _storePath;
    private VaultStoreData _data = new();

    public VaultStore(ILogger<VaultStore> logger)
    {
        _logger = logger;
        var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WorkspaceManager");
        Directory.CreateDirectory(appDataPath);
        _storePath = Path.Combine(appDataPath, "vaults.dat");
    }

    public string StorePath => _storePath;
    public bool StoreExists => File.Exists(_storePath);

    public bool Load()
    {
        try
        {
            // A missing file is created at once holding an empty store, so in that case Load
            // returns whether this first save succeeded.
            if (!StoreExists)
            {
                _data = new VaultStoreData();
                return Save();
            }

            var encrypted = File.ReadAllBytes(_storePath);
            var json = CryptoHelper.Decrypt(encrypted, EncryptionPassword);
            var data = JsonSerializer.Deserialize<VaultStoreData>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            _data = data ?? new VaultStoreData();
            _logger.LogInformation("Vault store loaded ({Count} vaults)", _data.Vaults.Count);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load vault store");
            return false;
        }
    }

    public bool Save()
    {
        try
        {
            var json = JsonSerializer.Serialize(_data, new JsonSerializerOptions
            {
                WriteIndented = true
            });
            var encrypted = CryptoHelper.Encrypt(json, EncryptionPassword);
            File.WriteAllBytes(_storePath, encrypted);
            _logger.LogDebug("Vault store saved");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save vault store");
            return false;
        }
    }

    /// <summary>
    /// Returns the live list, not a copy; changes made through it stay in memory until a later
    /// Save.
    /// </summary>
    public List<ProjectInfo> GetVaults() => _data.Vaults;

    public string? CurrentVaultId
    {
        get => _data.CurrentVaultId;
        set
        {
            _data.CurrentVaultId = value;
            Save();
        }
    }

    public bool SetVaults(List<ProjectInfo> vaults)
    {
        _data.Vaults = vaults;
        return Save();
    }

    public bool ImportIfMissing(IEnumerable<ProjectInfo> vaults, string? currentId)
    {
        var dirty = false;
        foreach (var vault in vaults)
        {
            // Entries are matched by Id only, so an entry whose Id already exists is skipped even
            // if its other fields differ.
            if (_data.Vaults.All(v => v.Id != vault.Id))
            {
                _data.Vaults.Add(vault);
                dirty = true;
            }
        }

        if (string.IsNullOrEmpty(_data.CurrentVaultId) && !string.IsNullOrEmpty(currentId))
        {
            _data.CurrentVaultId = currentId;
            dirty = true;
        }

        // The store is saved only when an entry was added or the current id was filled in. With
        // nothing new it returns false without writing, so false alone does not mean a failure.
        return dirty && Save();
    }
}
