/*
 * Edits the language, lock timeout, refresh interval, default launch command and autostart in a
 * modal dialog. Its fields are refilled from the stored settings each time it becomes visible. OK
 * validates the two numbers and applies autostart, then reads the stored settings again, changes
 * only the edited fields and saves. Only a successful save closes with OK, and MainForm then
 * reloads its own copy.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WorkspaceManager.Helpers;
using WorkspaceManager.Models;
using WorkspaceManager.Services;

namespace WorkspaceManager.Forms
{
    /// <summary>
    /// Dialog for the program settings. It is a singleton, so the current settings are loaded
    /// again each time it is shown.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// Index 0 is the fallback for a stored language that is not in this list.
        /// </summary>
        private static readonly string[] Languages = { "de", "en" };

        private readonly SettingsService _settingsService;

        private ComboBox _languageComboBox = null!;
        private NumericUpDown _lockTimeoutUpDown = null!;
        private NumericUpDown _refreshIntervalUpDown = null!;
        private TextBox _defaultLaunchTextBox = null!;
        private Button _browseLaunchButton = null!;
        private CheckBox _startWithWindowsCheckBox = null!;
        private Button _okButton = null!;
        private Button _cancelButton = null!;

        public SettingsForm(SettingsService settingsService)
        {
            _settingsService = settingsService;
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            this.Text = Loc.T("Settings_Title");
            this.Size = new Size(560, 330);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            AppIcon.Apply(this);

            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 7,
                Padding = new Padding(10)
            };
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 170F));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            // The narrow third column holds the browse button next to the launch command box.
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));

            _languageComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            _languageComboBox.Items.AddRange(Languages);
            mainLayout.Controls.Add(new Label { Text = Loc.T("Settings_LanguageLabel"), AutoSize = true }, 0, 0);
            mainLayout.Controls.Add(_languageComboBox, 1, 0);
            var restartHint = new Label { Text = Loc.T("Settings_LanguageHint"), AutoSize = true, ForeColor = Color.DimGray };
            mainLayout.Controls.Add(restartHint, 1, 1);
            mainLayout.SetColumnSpan(restartHint, 2);

            // Minimum 0 lets a zero reach the validation, which refuses it with a message.
            _lockTimeoutUpDown = new NumericUpDown { Minimum = 0, Maximum = 100000, Width = 120 };
            mainLayout.Controls.Add(new Label { Text = Loc.T("Settings_LockTimeoutLabel"), AutoSize = true }, 0, 2);
            mainLayout.Controls.Add(_lockTimeoutUpDown, 1, 2);

            // Same range as the lock timeout; a zero also reaches ValidateSettings, which gets to
            // refuse it.
            _refreshIntervalUpDown = new NumericUpDown { Minimum = 0, Maximum = 100000, Width = 120 };
            mainLayout.Controls.Add(new Label { Text = Loc.T("Settings_RefreshLabel"), AutoSize = true }, 0, 3);
            mainLayout.Controls.Add(_refreshIntervalUpDown, 1, 3);

            _defaultLaunchTextBox = new TextBox { Dock = DockStyle.Fill };
            _browseLaunchButton = new Button { Text = "...", Size = new Size(30, 20), Dock = DockStyle.Right };
            _browseLaunchButton.Click += BrowseLaunchButton_Click;
            mainLayout.Controls.Add(new Label { Text = Loc.T("Settings_DefaultLaunchLabel"), AutoSize = true }, 0, 4);
            mainLayout.Controls.Add(_defaultLaunchTextBox, 1, 4);
            mainLayout.Controls.Add(_browseLaunchButton, 2, 4);

            _startWithWindowsCheckBox = new CheckBox { Text = Loc.T("Settings_StartWithWindows"), AutoSize = true };
            mainLayout.Controls.Add(_startWithWindowsCheckBox, 1, 5);
            mainLayout.SetColumnSpan(_startWithWindowsCheckBox, 2);

            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            // Cancel closes the dialog through its DialogResult. OK has none, so it closes only
            // from OkButton_Click after validation and a successful save.
            _cancelButton = new Button { Text = Loc.T("Common_Cancel"), DialogResult = DialogResult.Cancel, Size = new Size(100, 35), Margin = new Padding(5) };
            _okButton = new Button { Text = Loc.T("Common_OK"), Size = new Size(100, 35), Margin = new Padding(5) };
            _okButton.Click += OkButton_Click;
            buttonPanel.Controls.Add(_cancelButton);
            buttonPanel.Controls.Add(_okButton);
            mainLayout.Controls.Add(buttonPanel, 0, 6);
            mainLayout.SetColumnSpan(buttonPanel, 3);

            this.Controls.Add(mainLayout);
            this.AcceptButton = _okButton;
            this.CancelButton = _cancelButton;
        }

        /// <summary>
        /// The event fires on hide too, so the fields are only loaded when the dialog is shown.
        /// Edits dropped by Cancel are therefore not shown again the next time.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
                PopulateFields();
        }

        private void PopulateFields()
        {
            var settings = _settingsService.LoadSettings() ?? new Settings();
            _languageComboBox.SelectedItem = Array.IndexOf(Languages, settings.Language) >= 0 ? settings.Language : Languages[0];
            // NumericUpDown.Value throws outside Minimum and Maximum, so stored values are clamped
            // first: -5 becomes 0 and 200000 becomes 100000.
            _lockTimeoutUpDown.Value = Math.Max(0, Math.Min(settings.LockTimeoutMinutes, 100000));
            _refreshIntervalUpDown.Value = Math.Max(0, Math.Min(settings.RefreshIntervalSeconds, 100000));
            _defaultLaunchTextBox.Text = settings.DefaultLaunchCommand;
            // The checkbox shows the real autostart state and not the stored flag.
            _startWithWindowsCheckBox.Checked = AutostartManager.IsEnabled();
        }

        private void BrowseLaunchButton_Click(object? sender, EventArgs e)
        {
            using var dialog = new OpenFileDialog
            {
                Title = Loc.T("Dialog_Browse_Launch"),
                Filter = Loc.T("Dialog_Browse_Filter")
            };
            if (dialog.ShowDialog(this) == DialogResult.OK)
                _defaultLaunchTextBox.Text = dialog.FileName;
        }

        private void OkButton_Click(object? sender, EventArgs e)
        {
            // This object only carries the two numbers to ValidateSettings; it is not the one that
            // gets saved.
            var edited = new Settings
            {
                LockTimeoutMinutes = (int)_lockTimeoutUpDown.Value,
                RefreshIntervalSeconds = (int)_refreshIntervalUpDown.Value
            };
            if (!_settingsService.ValidateSettings(edited))
            {
                MessageBox.Show(this, Loc.T("Settings_Msg_Invalid"), Loc.T("Common_ValidationError"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A failed autostart change is reported, but the other settings are still saved.
            if (!AutostartManager.SetEnabled(_startWithWindowsCheckBox.Checked, out var error))
            {
                MessageBox.Show(this, Loc.T("Settings_Msg_AutostartFailed", error ?? string.Empty), Loc.T("Common_Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The stored settings are read again so that fields this dialog does not edit, such as
            // the window place, are kept.
            var settings = _settingsService.LoadSettings() ?? new Settings();
            settings.Language = (string)_languageComboBox.SelectedItem!;
            settings.LockTimeoutMinutes = edited.LockTimeoutMinutes;
            settings.RefreshIntervalSeconds = edited.RefreshIntervalSeconds;
            settings.DefaultLaunchCommand = _defaultLaunchTextBox.Text.Trim();
            // The real state after SetEnabled is stored, which differs from the checkbox when the
            // change failed.
            settings.StartWithWindows = AutostartManager.IsEnabled();
            if (!_settingsService.SaveSettings(settings))
            {
                MessageBox.Show(this, Loc.T("Settings_Msg_SaveFailed"), Loc.T("Common_Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // OK is set only after a successful save; MainForm reloads the settings only on this
            // result.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
