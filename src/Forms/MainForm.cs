/*
 * Runs the main window of a vault check out and check in tool. The constructor loads the settings,
 * builds the controls, fills the vault list and points the lock, version and history services at
 * the current vault. Check out takes the lock, copies the network folder to the local one, then
 * starts an editor whose process name may be watched. Check in copies back, bumps the version,
 * records history and releases the lock. A timer keeps the heartbeat of a lock this user and
 * machine hold, and checks in by itself once the watched editor ends.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using WorkspaceManager.Helpers;
using WorkspaceManager.Models;
using WorkspaceManager.Services;

namespace WorkspaceManager.Forms
{
    /// <summary>
    /// Main window: the vault list, check out and check in of the current vault, its status, the
    /// message log and the tray icon.
    /// </summary>
    public class MainForm : Form
    {
        private readonly ProjectService _projectService;
        private readonly LockService _lockService;
        private readonly VersionService _versionService;
        private readonly HistoryService _historyService;
        private readonly SyncService _syncService;
        private readonly LauncherService _launcherService;
        private readonly SettingsService _settingsService;
        private readonly LoggingService _loggingService;
        private readonly FileHelper _fileHelper;
        /// <summary>
        /// One instance is reused for every settings dialog; it reloads its fields each time it
        /// becomes visible.
        /// </summary>
        private readonly SettingsForm _settingsForm;
        /// <summary>
        /// In-memory copy of the settings. It is replaced after the settings dialog saves, and
        /// written back with the window bounds when the window closes.
        /// </summary>
        private Settings _settings;

        /// <summary>
        /// The controls are assigned in InitializeComponents, which the constructor calls before
        /// anything reads them.
        /// </summary>
        private ListBox _vaultListBox = null!;
        private Button _newButton = null!;
        private Button _editButton = null!;
        private Button _deleteButton = null!;
        private Label _networkLabel = null!;
        private Label _localLabel = null!;
        private Label _versionLabel = null!;
        private Label _lockLabel = null!;
        private ListBox _historyListBox = null!;
        private Button _checkOutButton = null!;
        private Button _checkInButton = null!;
        private Button _uploadButton = null!;
        private Button _settingsButton = null!;
        private ListBox _logListBox = null!;
        private NotifyIcon _notifyIcon = null!;
        /// <summary>
        /// The interval is set in the constructor from the settings and again after the settings
        /// dialog saves.
        /// </summary>
        private readonly System.Windows.Forms.Timer _refreshTimer = new();

        /// <summary>
        /// True while FillVaultList rebuilds the list. It makes the selection handler ignore the
        /// changes that clearing and reselecting raise, so refilling never calls SwitchProject.
        /// </summary>
        private bool _fillingVaultList;

        /// <summary>
        /// Process name of the editor started by the last check out. While it is set, the timer
        /// checks the vault in as soon as no such process runs any more.
        /// </summary>
        private string? _watchedProcessName;

        /// <summary>
        /// Set before the first show: the window then stays hidden and only the tray icon shows.
        /// </summary>
        public bool StartInTray { get; set; }

        public MainForm(ProjectService projectService, LockService lockService, VersionService versionService,
            HistoryService historyService, SyncService syncService, LauncherService launcherService,
            SettingsService settingsService, LoggingService loggingService, FileHelper fileHelper,
            SettingsForm settingsForm)
        {
            _projectService = projectService;
            _lockService = lockService;
            _versionService = versionService;
            _historyService = historyService;
            _syncService = syncService;
            _launcherService = launcherService;
            _settingsService = settingsService;
            _loggingService = loggingService;
            _fileHelper = fileHelper;
            _settingsForm = settingsForm;
            // The settings are loaded first because RestoreWindowPlace and the timer interval read
            // them; a null result falls back to defaults.
            _settings = settingsService.LoadSettings() ?? new Settings();

            // The controls must exist before the saved log entries and the vault list are put into
            // them below.
            InitializeComponents();
            RestoreWindowPlace();

            // Old logs are cleared before the recent entries are read, so only the kept entries
            // are shown.
            _loggingService.ClearOldLogs();
            foreach (var entry in _loggingService.GetRecentLogEntries())
                _logListBox.Items.Add(entry);

            // The list is filled first: its selection events are ignored while filling, so
            // ApplyCurrentVault must then set up the services and status for the current vault.
            FillVaultList();
            ApplyCurrentVault();

            // The setting is in seconds and the timer wants milliseconds, so 30 becomes 30000.
            _refreshTimer.Interval = _settings.RefreshIntervalSeconds * 1000;
            _refreshTimer.Tick += RefreshTimer_Tick;
            _refreshTimer.Start();
        }

        private void InitializeComponents()
        {
            this.Text = Loc.T("Main_Title");
            this.Size = new Size(900, 640);
            this.MinimumSize = new Size(700, 500);
            this.StartPosition = FormStartPosition.CenterScreen;
            AppIcon.Apply(this);

            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 3,
                Padding = new Padding(10)
            };
            // The vault list takes a fixed 260 px column, the status the rest. The log row at the
            // bottom keeps 150 px.
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 260F));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // Row 0 holds the vault list and status and takes all spare height, row 1 sizes to the
            // action buttons, and row 2 is the log.
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 150F));

            // Vault list with its buttons
            var vaultGroup = new GroupBox { Text = Loc.T("Main_Group_Vaults"), Dock = DockStyle.Fill };
            // The items are the ProjectInfo objects themselves and only their Name is displayed,
            // so the handlers cast SelectedItem back to ProjectInfo.
            _vaultListBox = new ListBox { Dock = DockStyle.Fill, DisplayMember = nameof(ProjectInfo.Name) };
            _vaultListBox.SelectedIndexChanged += VaultListBox_SelectedIndexChanged;
            var vaultButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            _newButton = CreateButton("Main_Btn_New", NewButton_Click, 75);
            _editButton = CreateButton("Main_Btn_Edit", EditButton_Click, 75);
            _deleteButton = CreateButton("Main_Btn_Delete", DeleteButton_Click, 75);
            vaultButtons.Controls.AddRange(new Control[] { _newButton, _editButton, _deleteButton });
            vaultGroup.Controls.Add(_vaultListBox);
            vaultGroup.Controls.Add(vaultButtons);
            mainLayout.Controls.Add(vaultGroup, 0, 0);

            // Status of the current vault
            var statusGroup = new GroupBox { Text = Loc.T("Main_Group_Status"), Dock = DockStyle.Fill };
            var statusLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6 };
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110F));
            statusLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            _networkLabel = AddStatusRow(statusLayout, 0, "Main_Label_Network");
            _localLabel = AddStatusRow(statusLayout, 1, "Main_Label_Local");
            _versionLabel = AddStatusRow(statusLayout, 2, "Main_Label_Version");
            _lockLabel = AddStatusRow(statusLayout, 3, "Main_Label_Lock");
            statusLayout.Controls.Add(new Label { Text = Loc.T("Main_Label_History"), AutoSize = true }, 0, 4);
            _historyListBox = new ListBox { Dock = DockStyle.Fill };
            // The history list sits in row 5, spans both columns and, as the only percent row,
            // takes the height left over in the status box.
            statusLayout.Controls.Add(_historyListBox, 0, 5);
            statusLayout.SetColumnSpan(_historyListBox, 2);
            statusLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            statusLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            statusLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            statusLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            statusLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            statusLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            statusGroup.Controls.Add(statusLayout);
            mainLayout.Controls.Add(statusGroup, 1, 0);

            // Actions on the current vault
            var actionPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            _checkOutButton = CreateButton("Main_Btn_CheckOut", CheckOutButton_Click, 130);
            _checkInButton = CreateButton("Main_Btn_CheckIn", CheckInButton_Click, 130);
            _uploadButton = CreateButton("Main_Btn_Upload", UploadButton_Click, 130);
            _settingsButton = CreateButton("Main_Btn_Settings", SettingsButton_Click, 130);
            actionPanel.Controls.AddRange(new Control[] { _checkOutButton, _checkInButton, _uploadButton, _settingsButton });
            mainLayout.Controls.Add(actionPanel, 0, 1);
            mainLayout.SetColumnSpan(actionPanel, 2);

            _logListBox = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
            mainLayout.Controls.Add(_logListBox, 0, 2);
            mainLayout.SetColumnSpan(_logListBox, 2);

            this.Controls.Add(mainLayout);

            // Tray icon: a system icon stands in when the app icon is missing.
            var trayMenu = new ContextMenuStrip();
            // Exit calls Close, which runs MainForm_FormClosing and saves the settings. Minimizing
            // only hides the window.
            trayMenu.Items.Add(Loc.T("Main_Tray_Open"), null, (_, _) => ShowFromTray());
            trayMenu.Items.Add(Loc.T("Main_Tray_Exit"), null, (_, _) => Close());
            // The icon is visible from the start, so the app can still be reached when the window
            // starts hidden or is minimized.
            _notifyIcon = new NotifyIcon
            {
                Icon = AppIcon.Value ?? SystemIcons.Application,
                Text = Loc.T("Main_Title"),
                ContextMenuStrip = trayMenu,
                Visible = true
            };
            _notifyIcon.DoubleClick += (_, _) => ShowFromTray();

            this.Resize += MainForm_Resize;
            this.FormClosing += MainForm_FormClosing;
        }

        /// <summary>
        /// The text is looked up once when the button is made, so a language change shows only
        /// after a restart.
        /// </summary>
        private static Button CreateButton(string textKey, EventHandler onClick, int width)
        {
            var button = new Button { Text = Loc.T(textKey), Size = new Size(width, 30), Margin = new Padding(3) };
            button.Click += onClick;
            return button;
        }

        /// <summary>
        /// Puts a caption in column 0 and an empty value label in column 1 of the given row, and
        /// returns the value label so RefreshStatus can set its text.
        /// </summary>
        private static Label AddStatusRow(TableLayoutPanel layout, int row, string captionKey)
        {
            var value = new Label { AutoSize = true };
            layout.Controls.Add(new Label { Text = Loc.T(captionKey), AutoSize = true }, 0, row);
            layout.Controls.Add(value, 1, row);
            return value;
        }

        /// <summary>
        /// The override only acts on the first show: CreateHandle makes IsHandleCreated true, so
        /// every later Show, such as from the tray, passes its value through unchanged.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            // With --tray the first show only creates the window; it stays hidden until Open.
            if (StartInTray && !IsHandleCreated)
            {
                CreateHandle();
                value = false;
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Setting Normal undoes the minimized state, since MainForm_Resize hid the window when it
        /// was minimized.
        /// </summary>
        private void ShowFromTray()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Minimizing hides the window from the taskbar; only the tray icon stays, and ShowFromTray
        /// brings it back.
        /// </summary>
        private void MainForm_Resize(object? sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
                Hide();
        }

        private void RestoreWindowPlace()
        {
            // A width or height of zero or less means no place was saved, and the window keeps its
            // centered start.
            if (_settings.WindowWidth > 0 && _settings.WindowHeight > 0)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = new Rectangle(_settings.WindowLeft, _settings.WindowTop, _settings.WindowWidth, _settings.WindowHeight);
            }
        }

        /// <summary>
        /// The timer is stopped first so that no tick runs while the window closes.
        /// </summary>
        private void MainForm_FormClosing(object? sender, FormClosingEventArgs e)
        {
            _refreshTimer.Stop();
            // When the window is minimized or maximized, RestoreBounds gives its normal place, so
            // the restored size after a restart is never the full screen one.
            var bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            _settings.WindowLeft = bounds.Left;
            _settings.WindowTop = bounds.Top;
            _settings.WindowWidth = bounds.Width;
            _settings.WindowHeight = bounds.Height;
            _settingsService.SaveSettings(_settings);
            // The icon is hidden so that it does not linger in the tray after the program ends.
            _notifyIcon.Visible = false;
        }

        private void FillVaultList()
        {
            _fillingVaultList = true;
            _vaultListBox.Items.Clear();
            foreach (var project in _projectService.GetAllProjects())
                _vaultListBox.Items.Add(project);
            // This selection is not acted on because the flag is still set; ApplyCurrentVault does
            // that work after the list is filled.
            _vaultListBox.SelectedItem = _projectService.GetCurrentProject();
            _fillingVaultList = false;
        }

        /// <summary>
        /// Points the lock, version and history services at the current vault's network folder
        /// and shows its status.
        /// </summary>
        private void ApplyCurrentVault()
        {
            var project = _projectService.GetCurrentProject();
            // Without a current vault the services keep their previous paths, and RefreshStatus
            // shows dashes and disables the vault actions.
            if (project != null)
            {
                _lockService.UpdateNetworkPath(project.NetworkVault);
                _versionService.UpdateNetworkPath(project.NetworkVault);
                _historyService.UpdateNetworkPath(project.NetworkVault);
            }
            RefreshStatus();
        }

        private void VaultListBox_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (_fillingVaultList || _vaultListBox.SelectedItem is not ProjectInfo project)
                return;

            // The watch is cleared only after a successful switch. CheckIn acts on the current
            // project, so an editor started for the old vault must not check in the new one.
            if (_projectService.SwitchProject(project.Id))
            {
                _watchedProcessName = null;
                ApplyCurrentVault();
                Log(Loc.T("Main_Msg_VaultSelected", project.Name));
            }
        }

        private void NewButton_Click(object? sender, EventArgs e)
        {
            using var dialog = new ProjectDialog();
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            // A refused add keeps the list as it is; the message points at a name that may already
            // exist.
            if (!_projectService.AddProject(dialog.Project))
            {
                ShowError(Loc.T("Main_Msg_AddFailed", dialog.Project.Name));
                return;
            }
            // The list is rebuilt from the service so that it shows the new vault, and the status
            // follows whatever vault is current afterwards.
            FillVaultList();
            ApplyCurrentVault();
            Log(Loc.T("Main_Msg_VaultAdded", dialog.Project.Name));
        }

        private void EditButton_Click(object? sender, EventArgs e)
        {
            if (_vaultListBox.SelectedItem is not ProjectInfo project)
                return;

            // The dialog opens with the selected vault's values; its Project is then passed to
            // UpdateProject.
            using var dialog = new ProjectDialog(project);
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;

            if (!_projectService.UpdateProject(dialog.Project))
            {
                ShowError(Loc.T("Main_Msg_UpdateFailed", dialog.Project.Name));
                return;
            }
            FillVaultList();
            ApplyCurrentVault();
            Log(Loc.T("Main_Msg_VaultUpdated", dialog.Project.Name));
        }

        private void DeleteButton_Click(object? sender, EventArgs e)
        {
            if (_vaultListBox.SelectedItem is not ProjectInfo project)
                return;

            if (MessageBox.Show(this, Loc.T("Main_Msg_ConfirmDelete", project.Name), Loc.T("Main_Title_Confirm"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            // When DeleteProject returns false nothing is logged and the list stays as it is.
            if (_projectService.DeleteProject(project.Id))
            {
                Log(Loc.T("Main_Msg_VaultDeleted", project.Name));
                FillVaultList();
                ApplyCurrentVault();
            }
        }

        /// <summary>
        /// The steps run in this order: validate, read the version, take the lock, copy, open. Each
        /// failure stops before the next step, and a failed copy gives back the lock just taken.
        /// </summary>
        private void CheckOutButton_Click(object? sender, EventArgs e)
        {
            var project = _projectService.GetCurrentProject();
            if (project == null || !_projectService.ValidateProject(project))
            {
                ShowError(Loc.T("Main_Msg_NoValidVault"));
                return;
            }

            int version = _versionService.GetCurrentVersion();
            // A negative value means the version could not be read. The check comes before the
            // lock, so no lock is left behind.
            if (version < 0)
            {
                ShowError(Loc.T("Main_Msg_VersionUnreadable"));
                return;
            }

            // The lock is stamped with the Windows user, the machine and the version read above;
            // HoldsLock later matches the user and machine.
            if (!_lockService.AcquireLock(Environment.UserName, Environment.MachineName, version))
            {
                // When the lock cannot be taken, the current holder is named if there is one;
                // otherwise the generic check out message shows the network folder.
                var holder = _lockService.GetLock();
                ShowError(holder == null ? Loc.T("Main_Msg_CheckOutFailed", project.NetworkVault) : Loc.T("Main_Msg_LockedBy", holder.User, holder.Computer));
                RefreshStatus();
                return;
            }

            // The copy runs only while the lock is held. If it fails the lock is released, so the
            // vault does not stay locked with no working copy.
            if (!_syncService.SyncNetworkToLocal(project.NetworkVault, project.LocalVault))
            {
                _lockService.UnlockQuietly(Environment.UserName, Environment.MachineName);
                ShowError(Loc.T("Main_Msg_CheckOutFailed", project.NetworkVault));
                RefreshStatus();
                return;
            }
            Log(Loc.T("Main_Msg_CheckedOut", project.Name, version));

            // The vault's own command wins; the settings' default serves vaults that have none.
            var launchCommand = string.IsNullOrWhiteSpace(project.LaunchCommand) ? _settings.DefaultLaunchCommand : project.LaunchCommand;
            // When opening fails, the vault stays checked out and locked; it can still be checked
            // in with the button.
            if (_launcherService.OpenWorkspace(project.LocalVault, launchCommand, project.LaunchArguments, project.OpenInExplorerFallback))
            {
                Log(Loc.T("Main_Msg_Opened", project.LocalVault));
                // Only a vault with a process name gets watched. Without one the timer never
                // checks in, and the user checks in by hand.
                _watchedProcessName = string.IsNullOrWhiteSpace(project.LaunchAppName) ? null : project.LaunchAppName;
            }
            else
            {
                ShowError(Loc.T("Main_Msg_OpenFailed", project.LocalVault));
            }
            RefreshStatus();
        }

        private void CheckInButton_Click(object? sender, EventArgs e)
        {
            CheckIn();
        }

        /// <summary>
        /// The watch is cleared first, even if the upload then fails, so a failed automatic check
        /// in is not tried again on each tick; the user retries with the button.
        /// </summary>
        private void CheckIn()
        {
            _watchedProcessName = null;
            var project = _projectService.GetCurrentProject();
            // Without a current vault nothing happens and no message is shown.
            if (project == null)
                return;

            // A failed upload keeps the lock, so nobody else can check out the older share copy.
            if (!_syncService.SyncLocalToNetwork(project.LocalVault, project.NetworkVault))
            {
                ShowError(Loc.T("Main_Msg_CheckInFailed", project.NetworkVault));
                RefreshStatus();
                return;
            }

            // The version is raised only after a successful upload, history records that new
            // number, and the lock is released last. For example, version 7 becomes 8 and history
            // gets 8.
            int version = _versionService.IncrementVersion();
            _historyService.RecordSync(Environment.UserName, Environment.MachineName, version);
            _lockService.UnlockQuietly(Environment.UserName, Environment.MachineName);
            Log(Loc.T("Main_Msg_CheckedIn", project.Name, version));
            RefreshStatus();
        }

        /// <summary>
        /// Copies the local folder to the network folder after a confirmation. It takes no lock and
        /// changes no version or history.
        /// </summary>
        private void UploadButton_Click(object? sender, EventArgs e)
        {
            var project = _projectService.GetCurrentProject();
            if (project == null || !_projectService.ValidateProject(project))
            {
                ShowError(Loc.T("Main_Msg_NoValidVault"));
                return;
            }

            if (MessageBox.Show(this, Loc.T("Main_Msg_ConfirmUpload", project.LocalVault, project.NetworkVault), Loc.T("Main_Title_Confirm"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            if (_syncService.UploadLocalToNetwork(project.LocalVault, project.NetworkVault))
                Log(Loc.T("Main_Msg_Uploaded", project.NetworkVault));
            else
                ShowError(Loc.T("Main_Msg_UploadFailed", project.NetworkVault));
            RefreshStatus();
        }

        private void SettingsButton_Click(object? sender, EventArgs e)
        {
            if (_settingsForm.ShowDialog(this) != DialogResult.OK)
                return;

            // The dialog has saved the settings already, so they are read back from disk; if that
            // read gives null, the old copy stays.
            _settings = _settingsService.LoadSettings() ?? _settings;
            // The new interval takes effect at once, without restarting the timer.
            _refreshTimer.Interval = _settings.RefreshIntervalSeconds * 1000;
            Log(Loc.T("Main_Msg_SettingsSaved"));
            RefreshStatus();
        }

        private void RefreshTimer_Tick(object? sender, EventArgs e)
        {
            // The heartbeat is renewed only for a lock that this user on this machine holds, so
            // another holder's lock is left alone.
            if (HoldsLock(_lockService.GetLock()))
                _lockService.UpdateHeartbeat();

            // The editor started by the check out has ended: the vault goes back by itself.
            if (_watchedProcessName != null && !_launcherService.IsProcessRunning(_watchedProcessName))
            {
                Log(Loc.T("Main_Msg_EditorClosed", _watchedProcessName));
                CheckIn();
                // CheckIn refreshes the status itself, so the tick returns here instead of
                // refreshing twice.
                return;
            }
            RefreshStatus();
        }

        /// <summary>
        /// A lock counts as ours only when both the user name and the machine name match exactly.
        /// The == comparison is ordinal, so names that differ only in case do not match.
        /// </summary>
        private static bool HoldsLock(LockInfo? lockInfo)
        {
            return lockInfo != null && lockInfo.User == Environment.UserName && lockInfo.Computer == Environment.MachineName;
        }

        /// <summary>
        /// The lock is read once and is used for both the label and the button states. Check in is
        /// enabled only for our own lock. Check out stays enabled when another user holds the lock,
        /// so AcquireLock can report who holds it.
        /// </summary>
        private void RefreshStatus()
        {
            var project = _projectService.GetCurrentProject();
            _editButton.Enabled = _deleteButton.Enabled = project != null;
            _historyListBox.Items.Clear();
            if (project == null)
            {
                _networkLabel.Text = _localLabel.Text = _versionLabel.Text = _lockLabel.Text = "-";
                _checkOutButton.Enabled = _checkInButton.Enabled = _uploadButton.Enabled = false;
                return;
            }

            _networkLabel.Text = project.NetworkVault;
            _localLabel.Text = project.LocalVault;
            // The version is read only when the network folder exists; otherwise a dash is shown.
            _versionLabel.Text = Directory.Exists(project.NetworkVault) ? _versionService.GetCurrentVersion().ToString() : "-";

            var lockInfo = _lockService.GetLock();
            if (lockInfo == null)
            {
                _lockLabel.Text = Loc.T("Main_Lock_Free");
            }
            else
            {
                _lockLabel.Text = Loc.T("Main_Lock_Held", lockInfo.User, lockInfo.Computer, FormatTime(lockInfo.StartTime), FormatTime(lockInfo.LastHeartbeat));
                // Stale only marks the label; the lock is shown and handled as held.
                if (_lockService.IsLockStale(_settings.LockTimeoutMinutes))
                    _lockLabel.Text += " " + Loc.T("Main_Lock_Stale");
            }

            _historyListBox.BeginUpdate();
            // Only the ten most recent history lines are shown, rebuilt on every refresh.
            foreach (var line in _historyService.GetRecentHistory(10))
                _historyListBox.Items.Add(line);
            _historyListBox.EndUpdate();

            bool ownsLock = HoldsLock(lockInfo);
            _checkInButton.Enabled = ownsLock;
            _checkOutButton.Enabled = !ownsLock;
            _uploadButton.Enabled = true;
        }

        /// <summary>
        /// Lock times are stored as UTC round-trip strings; they are shown in local time.
        /// </summary>
        private static string FormatTime(string value)
        {
            // RoundtripKind keeps the UTC kind of a round-trip string, so ToLocalTime shifts it by
            // the local offset. A value that cannot be parsed is shown unchanged.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var time)
                ? time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")
                : value;
        }

        private void ShowError(string message)
        {
            // The message is logged before the modal box, so it is written even while the box is
            // open.
            Log(message);
            MessageBox.Show(this, message, Loc.T("Common_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows a message in the window's log and appends it to today's log file.
        /// </summary>
        private void Log(string message)
        {
            // Each line is stamped with local time. TopIndex keeps the newest line in view.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}";
            _logListBox.Items.Add(line);
            _logListBox.TopIndex = _logListBox.Items.Count - 1;
            try
            {
                _fileHelper.AppendTextLine(_loggingService.GetTodayLogFile(), line);
            }
            catch (Exception ex)
            {
                // A failed file write is shown in the list instead of thrown, so logging never
                // breaks the action that called it.
                _logListBox.Items.Add(ex.Message);
            }
        }
    }
}
