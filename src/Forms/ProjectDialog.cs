/*
 * A modal form that edits a ProjectInfo: the constructor keeps the passed project, or creates a
 * new one, then builds a three-column grid of labelled inputs and copies the project's values into
 * them. Browse buttons fill the two vault folders and the launch executable from system pickers.
 * Only the OK handler writes back to the project. It first requires a name, a network vault and a
 * local vault, then trims the text, stores blank optional launch fields as null and stamps the
 * modification time. Cancel closes the form without writing any field.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WorkspaceManager.Models;
using WorkspaceManager.Helpers;

namespace WorkspaceManager.Forms
{
    /// <summary>
    /// Dialog for creating or editing a project
    /// </summary>
    public class ProjectDialog : Form
    {
        /// <summary>
        /// All controls are assigned in InitializeComponents, which the constructor runs before any
        /// handler or PopulateFields can read them; the null-forgiving initializers only cover the
        /// time before that.
        /// </summary>
        private TextBox _projectNameTextBox = null!;
        private TextBox _networkVaultTextBox = null!;
        private TextBox _localVaultTextBox = null!;
        private TextBox _descriptionTextBox = null!;
        private TextBox _launchCommandTextBox = null!;
        private TextBox _launchAppNameTextBox = null!;
        private TextBox _launchArgumentsTextBox = null!;
        private CheckBox _explorerFallbackCheckBox = null!;
        private Button _browseNetworkButton = null!;
        private Button _browseLocalButton = null!;
        private Button _browseLaunchButton = null!;

        private Button _okButton = null!;
        private Button _cancelButton = null!;

        /// <summary>
        /// The project being edited; its fields change only in OkButton_Click, after every required
        /// input has passed validation.
        /// </summary>
        private ProjectInfo _project;
        /// <summary>
        /// True when the constructor got no project; it is used only to choose the window title.
        /// </summary>
        private readonly bool _isNew;

        /// <summary>
        /// Returns the edited project; its values reflect the inputs only after OK succeeded.
        /// </summary>
        public ProjectInfo Project => _project;

        /// <summary>
        /// Initializes a new instance of ProjectDialog
        /// </summary>
        /// <param name="existingProject">Existing project to edit (or null for new project)</param>
        public ProjectDialog(ProjectInfo? existingProject = null)
        {
            _isNew = existingProject == null;
            // A new project starts from ProjectInfo's defaults, so the fields show whatever that
            // constructor sets.
            _project = existingProject ?? new ProjectInfo();

            // Controls must exist before PopulateFields assigns their values, so this order is
            // required.
            InitializeComponents();
            PopulateFields();
        }

        private void InitializeComponents()
        {
            // Form properties
            this.Text = _isNew ? Loc.T("Dialog_Title_New") : Loc.T("Dialog_Title_Edit");
            // The size is fixed and the border cannot be resized, so the grid below must fit
            // within 600 by 560.
            this.Size = new Size(600, 560);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            WorkspaceManager.Helpers.AppIcon.Apply(this);

            // Create main layout table
            var mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 9,
                Padding = new Padding(10)
            };

            // Column 0 holds labels at 120 px, column 2 holds the 35 px browse buttons, and column
            // 1 takes all remaining width; rows without a browse button span columns 1 and 2.
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));

            // Project Name
            var lblName = new Label { Text = Loc.T("Dialog_NameLabel"), AutoSize = true };
            _projectNameTextBox = new TextBox { Dock = DockStyle.Fill, Text = _project.Name };
            mainLayout.Controls.Add(lblName, 0, 0);
            mainLayout.Controls.Add(_projectNameTextBox, 1, 0);
            mainLayout.SetColumnSpan(_projectNameTextBox, 2);

            // Description
            var lblDesc = new Label { Text = Loc.T("Dialog_DescriptionLabel"), AutoSize = true };
            _descriptionTextBox = new TextBox
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                Text = _project.Description,
                Height = 60
            };
            mainLayout.Controls.Add(lblDesc, 0, 1);
            mainLayout.Controls.Add(_descriptionTextBox, 1, 1);
            mainLayout.SetColumnSpan(_descriptionTextBox, 2);

            // Network Vault
            var lblNetwork = new Label { Text = Loc.T("Dialog_NetworkLabel"), AutoSize = true };
            _networkVaultTextBox = new TextBox { Dock = DockStyle.Fill, Text = _project.NetworkVault };
            // The 30 px button docks right inside the 35 px third column.
            _browseNetworkButton = new Button { Text = "...", Size = new Size(30, 20), Dock = DockStyle.Right };
            _browseNetworkButton.Click += BrowseNetworkButton_Click;

            mainLayout.Controls.Add(lblNetwork, 0, 2);
            mainLayout.Controls.Add(_networkVaultTextBox, 1, 2);
            mainLayout.Controls.Add(_browseNetworkButton, 2, 2);

            // Local Vault
            var lblLocal = new Label { Text = Loc.T("Dialog_LocalLabel"), AutoSize = true };
            _localVaultTextBox = new TextBox { Dock = DockStyle.Fill, Text = _project.LocalVault };
            _browseLocalButton = new Button { Text = "...", Size = new Size(30, 20), Dock = DockStyle.Right };
            _browseLocalButton.Click += BrowseLocalButton_Click;

            mainLayout.Controls.Add(lblLocal, 0, 3);
            mainLayout.Controls.Add(_localVaultTextBox, 1, 3);
            mainLayout.Controls.Add(_browseLocalButton, 2, 3);

            // Launch executable
            var lblLaunch = new Label { Text = Loc.T("Dialog_LaunchLabel"), AutoSize = true };
            // Launch fields may be null on the project, so they fall back to empty text here and
            // in PopulateFields.
            _launchCommandTextBox = new TextBox { Dock = DockStyle.Fill, Text = _project.LaunchCommand ?? string.Empty };
            _browseLaunchButton = new Button { Text = "...", Size = new Size(30, 20), Dock = DockStyle.Right };
            _browseLaunchButton.Click += BrowseLaunchButton_Click;

            mainLayout.Controls.Add(lblLaunch, 0, 4);
            mainLayout.Controls.Add(_launchCommandTextBox, 1, 4);
            mainLayout.Controls.Add(_browseLaunchButton, 2, 4);

            // Launch application name
            var lblLaunchName = new Label { Text = Loc.T("Dialog_LaunchNameLabel"), AutoSize = true };
            _launchAppNameTextBox = new TextBox { Dock = DockStyle.Fill, Text = _project.LaunchAppName ?? string.Empty };
            mainLayout.Controls.Add(lblLaunchName, 0, 5);
            mainLayout.Controls.Add(_launchAppNameTextBox, 1, 5);
            mainLayout.SetColumnSpan(_launchAppNameTextBox, 2);

            // Launch arguments
            var lblArgs = new Label { Text = Loc.T("Dialog_ArgsLabel"), AutoSize = true };
            _launchArgumentsTextBox = new TextBox { Dock = DockStyle.Fill, Text = _project.LaunchArguments ?? string.Empty };
            mainLayout.Controls.Add(lblArgs, 0, 6);
            mainLayout.Controls.Add(_launchArgumentsTextBox, 1, 6);
            mainLayout.SetColumnSpan(_launchArgumentsTextBox, 2);

            // Explorer fallback
            _explorerFallbackCheckBox = new CheckBox
            {
                Text = Loc.T("Dialog_ExplorerFallback"),
                AutoSize = true,
                Checked = _project.OpenInExplorerFallback
            };
            // The checkbox carries its own text, so it has no label and sits in column 1 to line
            // up with the inputs.
            mainLayout.Controls.Add(_explorerFallbackCheckBox, 1, 7);
            mainLayout.SetColumnSpan(_explorerFallbackCheckBox, 2);

            // Button panel
            var buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true
            };

            // Its DialogResult makes a click close the modal form directly, skipping validation
            // and leaving the project unchanged.
            _cancelButton = new Button
            {
                Text = Loc.T("Common_Cancel"),
                DialogResult = DialogResult.Cancel,
                Size = new Size(100, 35),
                Margin = new Padding(5)
            };

            // OK has no DialogResult of its own, so the form stays open until OkButton_Click sets
            // one after validation passes.
            _okButton = new Button
            {
                Text = Loc.T("Common_OK"),
                Size = new Size(100, 35),
                Margin = new Padding(5)
            };
            _okButton.Click += OkButton_Click;

            buttonPanel.Controls.Add(_cancelButton);
            buttonPanel.Controls.Add(_okButton);
            mainLayout.Controls.Add(buttonPanel, 0, 8);
            mainLayout.SetColumnSpan(buttonPanel, 3);

            this.Controls.Add(mainLayout);
        }

        /// <summary>
        /// Copies each project value into its control; null launch values appear as empty text.
        /// </summary>
        private void PopulateFields()
        {
            if (_project != null)
            {
                _projectNameTextBox.Text = _project.Name;
                _descriptionTextBox.Text = _project.Description;
                _networkVaultTextBox.Text = _project.NetworkVault;
                _localVaultTextBox.Text = _project.LocalVault;
                _launchCommandTextBox.Text = _project.LaunchCommand ?? string.Empty;
                _launchAppNameTextBox.Text = _project.LaunchAppName ?? string.Empty;
                _launchArgumentsTextBox.Text = _project.LaunchArguments ?? string.Empty;
                _explorerFallbackCheckBox.Checked = _project.OpenInExplorerFallback;
            }
        }

        /// <summary>
        /// Opens a folder picker for the network vault and replaces the text box contents only when
        /// the user confirms.
        /// </summary>
        private void BrowseNetworkButton_Click(object? sender, EventArgs e)
        {
            using var dialog = new FolderBrowserDialog
            {
                Description = Loc.T("Dialog_Browse_Network")
            };

            // Passing this makes the picker modal to this dialog; cancelling it leaves the current
            // text as is.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                _networkVaultTextBox.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Same pattern as the network browse, writing to the local vault box.
        /// </summary>
        private void BrowseLocalButton_Click(object? sender, EventArgs e)
        {
            using var dialog = new FolderBrowserDialog
            {
                Description = Loc.T("Dialog_Browse_Local")
            };

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                _localVaultTextBox.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Picks the launch executable, starting in the folder of the path already typed, if that
        /// folder exists.
        /// </summary>
        private void BrowseLaunchButton_Click(object? sender, EventArgs e)
        {
            using var dialog = new OpenFileDialog
            {
                Title = Loc.T("Dialog_Browse_Launch"),
                Filter = Loc.T("Dialog_Browse_Filter")
            };

            if (!string.IsNullOrWhiteSpace(_launchCommandTextBox.Text))
            {
                try
                {
                    // For example "C:\Tools\app.exe" yields "C:\Tools"; a bare "app.exe" yields an
                    // empty string, which the next check skips.
                    var initialDirectory = System.IO.Path.GetDirectoryName(_launchCommandTextBox.Text);
                    if (!string.IsNullOrWhiteSpace(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
                    {
                        dialog.InitialDirectory = initialDirectory;
                    }
                }
                catch
                {
                    // Ignore invalid path text and keep browse dialog default directory.
                }
            }

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                _launchCommandTextBox.Text = dialog.FileName;
                // The application name is filled only when blank, so a name the user typed is
                // kept; choosing "C:\Tools\app.exe" fills in "app".
                if (string.IsNullOrWhiteSpace(_launchAppNameTextBox.Text))
                {
                    _launchAppNameTextBox.Text = System.IO.Path.GetFileNameWithoutExtension(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Checks name, network vault and local vault in that order; the first blank one shows a
        /// warning, takes focus and returns, leaving the dialog open with nothing written.
        /// </summary>
        private void OkButton_Click(object? sender, EventArgs e)
        {
            // Validate inputs
            if (string.IsNullOrWhiteSpace(_projectNameTextBox.Text))
            {
                MessageBox.Show(Loc.T("Dialog_Msg_NameRequired"),
                    Loc.T("Common_ValidationError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                _projectNameTextBox.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(_networkVaultTextBox.Text))
            {
                MessageBox.Show(Loc.T("Dialog_Msg_NetworkRequired"),
                    Loc.T("Common_ValidationError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                _networkVaultTextBox.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(_localVaultTextBox.Text))
            {
                MessageBox.Show(Loc.T("Dialog_Msg_LocalRequired"),
                    Loc.T("Common_ValidationError"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                _localVaultTextBox.Focus();
                return;
            }

            // Update project
            if (_project != null)
            {
                // The required fields passed IsNullOrWhiteSpace, so their trimmed values are never
                // empty.
                _project.Name = _projectNameTextBox.Text.Trim();
                _project.Description = _descriptionTextBox.Text.Trim();
                _project.NetworkVault = _networkVaultTextBox.Text.Trim();
                _project.LocalVault = _localVaultTextBox.Text.Trim();
                // Whitespace-only optional input becomes null rather than an empty string; for
                // example "   " is stored as null.
                _project.LaunchCommand = string.IsNullOrWhiteSpace(_launchCommandTextBox.Text)
                    ? null
                    : _launchCommandTextBox.Text.Trim();
                _project.LaunchAppName = string.IsNullOrWhiteSpace(_launchAppNameTextBox.Text)
                    ? null
                    : _launchAppNameTextBox.Text.Trim();
                _project.LaunchArguments = string.IsNullOrWhiteSpace(_launchArgumentsTextBox.Text)
                    ? null
                    : _launchArgumentsTextBox.Text.Trim();
                _project.OpenInExplorerFallback = _explorerFallbackCheckBox.Checked;
                // The round-trip "O" format of a UTC time gives an ISO 8601 string with fractional
                // seconds and a trailing Z.
                _project.LastModified = DateTime.UtcNow.ToString("O");
            }

            // Setting DialogResult is what a ShowDialog caller sees as OK; Close then ends the
            // form.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
