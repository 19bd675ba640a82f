/*
 * Keeps a list of vault entries and a current-vault selection through a VaultStore. Add, update
 * and delete change the list that GetVaults returns and then call Save, while switching only sets
 * CurrentVaultId. Whenever no valid selection exists, the current vault falls back to the first
 * entry. Adding the first entry selects it, and deleting the selected entry moves the selection to
 * the first remaining entry or to null. Mutating methods log and return false on a missing entry,
 * a duplicate name or an exception.
 */
using Microsoft.Extensions.Logging;
using WorkspaceManager.Models;

namespace WorkspaceManager.Services
{
    public class ProjectService
    {
        private readonly VaultStore _vaultStore;
        private readonly ILogger<ProjectService> _logger;

        public ProjectService(VaultStore vaultStore, ILogger<ProjectService> logger)
        {
            _vaultStore = vaultStore;
            _logger = logger;
        }

        /// <summary>
        /// Get all vaults
        /// </summary>
        public List<ProjectInfo> GetAllProjects()
        {
            return _vaultStore.GetVaults();
        }

        /// <summary>
        /// Get the currently selected vault
        /// </summary>
        public ProjectInfo? GetCurrentProject()
        {
            var vaults = _vaultStore.GetVaults();
            if (vaults.Count == 0)
                return null;

            var currentId = _vaultStore.CurrentVaultId;
            if (!string.IsNullOrEmpty(currentId))
            {
                var current = vaults.FirstOrDefault(p => p.Id == currentId);
                if (current != null)
                    return current;
            }

            // Reached when CurrentVaultId is null, empty or matches no entry. The first entry is
            // returned, and the stored selection is left unchanged.
            return vaults[0];
        }

        /// <summary>
        /// Switch to a different vault by ID
        /// </summary>
        public bool SwitchProject(string projectId)
        {
            try
            {
                var project = _vaultStore.GetVaults().FirstOrDefault(p => p.Id == projectId);
                if (project == null)
                {
                    _logger.LogError("Vault with ID {ProjectId} not found", projectId);
                    return false;
                }

                // Only sets the selection; unlike add, update and delete, this method does not
                // call Save.
                _vaultStore.CurrentVaultId = projectId;

                _logger.LogInformation("Switched to vault: {ProjectName}", project.Name);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to switch vault");
                return false;
            }
        }

        /// <summary>
        /// Add a new vault
        /// </summary>
        public bool AddProject(ProjectInfo project)
        {
            try
            {
                var vaults = _vaultStore.GetVaults();

                // Names must be unique by an exact, case-sensitive match. Ids are not checked for
                // duplicates, so a caller-supplied Id that already exists is accepted.
                if (vaults.Any(p => p.Name == project.Name))
                {
                    _logger.LogWarning("Vault with name {ProjectName} already exists", project.Name);
                    return false;
                }

                if (string.IsNullOrEmpty(project.Id))
                {
                    // The caller's object is changed in place, so after the call it holds the new
                    // Id.
                    project.Id = Guid.NewGuid().ToString();
                }

                // Both timestamps are overwritten even when the caller filled them in.
                project.CreatedAt = DateTime.UtcNow.ToString("O");
                project.LastModified = DateTime.UtcNow.ToString("O");

                vaults.Add(project);

                // Count is read after the add, so a value of 1 means this is the first entry, and
                // it becomes the current vault.
                if (vaults.Count == 1)
                    _vaultStore.CurrentVaultId = project.Id;

                _vaultStore.Save();

                _logger.LogInformation("Added new vault: {ProjectName}", project.Name);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to add vault");
                return false;
            }
        }

        /// <summary>
        /// Update an existing vault
        /// </summary>
        public bool UpdateProject(ProjectInfo project)
        {
            try
            {
                var vaults = _vaultStore.GetVaults();

                var existing = vaults.FirstOrDefault(p => p.Id == project.Id);
                if (existing == null)
                {
                    _logger.LogError("Vault with ID {ProjectId} not found", project.Id);
                    return false;
                }

                project.LastModified = DateTime.UtcNow.ToString("O");

                // The whole entry is replaced at the same index, so its position and the selection
                // are kept. CreatedAt and every other field come from the passed object, not the
                // stored one, and a new name is not checked against the other names.
                var index = vaults.IndexOf(existing);
                vaults[index] = project;

                _vaultStore.Save();

                _logger.LogInformation("Updated vault: {ProjectName}", project.Name);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update vault");
                return false;
            }
        }

        /// <summary>
        /// Delete a vault
        /// </summary>
        public bool DeleteProject(string projectId)
        {
            try
            {
                var vaults = _vaultStore.GetVaults();

                var project = vaults.FirstOrDefault(p => p.Id == projectId);
                if (project == null)
                {
                    _logger.LogError("Vault with ID {ProjectId} not found", projectId);
                    return false;
                }

                vaults.Remove(project);

                if (_vaultStore.CurrentVaultId == projectId)
                    _vaultStore.CurrentVaultId = vaults.Count > 0 ? vaults[0].Id : null;

                _vaultStore.Save();

                _logger.LogInformation("Deleted vault: {ProjectName}", project.Name);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to delete vault");
                return false;
            }
        }

        /// <summary>
        /// Validate a vault entry
        /// </summary>
        public bool ValidateProject(ProjectInfo project)
        {
            // Checks run in order and stop at the first failure, so only one warning is logged.
            // Whitespace-only values count as empty, and the paths are not checked for existence.
            if (string.IsNullOrWhiteSpace(project.Name))
            {
                _logger.LogWarning("Vault name is empty");
                return false;
            }

            if (string.IsNullOrWhiteSpace(project.NetworkVault))
            {
                _logger.LogWarning("Vault network path is empty");
                return false;
            }

            if (string.IsNullOrWhiteSpace(project.LocalVault))
            {
                _logger.LogWarning("Vault local path is empty");
                return false;
            }

            return true;
        }
    }
}
