/*
 * Drives the main window through its private controls against the services the program builds,
 * real folders under the scratch path that Reset returns, and a script that acts as the editor.
 * Dialogs the window opens are answered, in the order they appear, by the callbacks passed to
 * Click, and the texts Click returns are matched against localized messages. Tests that build
 * services twice check what a fresh provider reads back, which shows what the window wrote to the
 * store. OpenVault holds the shared setup: a share with notes, an empty local folder, and one
 * vault that is current when the window is shown.
 */
using Microsoft.Extensions.DependencyInjection;
using WorkspaceManager.Forms;
using WorkspaceManager.Helpers;
using WorkspaceManager.Models;
using WorkspaceManager.Services;
using Xunit;
using static WorkspaceManager.Tests.TestApp;

namespace WorkspaceManager.Tests;

public class MainFormTests
{
    /// <summary>
    /// The OK press triggers the dialog's validation, so a refused entry raises a message and
    /// leaves this dialog open for further answers.
    /// </summary>
    private static void FillProjectDialog(Form dialog, string name, string network, string local)
    {
        Field<TextBox>(dialog, "_projectNameTextBox").Text = name;
        Field<TextBox>(dialog, "_networkVaultTextBox").Text = network;
        Field<TextBox>(dialog, "_localVaultTextBox").Text = local;
        Press(dialog, "_okButton");
    }

    /// <summary>
    /// The list holds ProjectInfo objects, so this returns their names in display order.
    /// </summary>
    private static string[] VaultNames(MainForm form) =>
        Field<ListBox>(form, "_vaultListBox").Items.Cast<ProjectInfo>().Select(p => p.Name).ToArray();

    [Fact]
    public void Vaults_are_added_edited_chosen_and_deleted_and_kept_in_the_store()
    {
        // Reset gives a fresh scratch folder whose paths are used for the vault folders.
        var scratch = Reset();
        using (var provider = BuildServices())
        {
            var form = provider.GetRequiredService<MainForm>();
            form.Show();

            // An empty name needs three answers: the fill callback presses OK, the name-required
            // message is confirmed with OK, and the project dialog, still open, is cancelled, so
            // no vault is added.
            var texts = Click(form, "_newButton",
                dialog => FillProjectDialog(dialog, "", "/share", "/local"),
                Answer(DialogResult.OK),
                Answer(DialogResult.Cancel));
            Assert.Contains(Loc.T("Dialog_Msg_NameRequired"), texts);
            Assert.Empty(VaultNames(form));

            Click(form, "_newButton", dialog => FillProjectDialog(dialog, "Notes", scratch + "/share", scratch + "/local"));
            Click(form, "_newButton", dialog => FillProjectDialog(dialog, "Other", scratch + "/other", scratch + "/local2"));
            // A second vault named "Notes" is refused with the add-failed message, so duplicate
            // names never reach the list.
            texts = Click(form, "_newButton", dialog => FillProjectDialog(dialog, "Notes", "/x", "/y"));
            Assert.Contains(Loc.T("Main_Msg_AddFailed", "Notes"), texts);
            Assert.Equal(new[] { "Notes", "Other" }, VaultNames(form));
            form.Close();
        }

        // A new provider has to load the vaults from the store, so seeing both names here proves
        // the first window saved them.
        using (var provider = BuildServices())
        {
            var form = provider.GetRequiredService<MainForm>();
            form.Show();
            Assert.Equal(new[] { "Notes", "Other" }, VaultNames(form));

            // Selecting index 1 ("Other") makes it the current project in ProjectService and fills
            // the labels with its network folder.
            Field<ListBox>(form, "_vaultListBox").SelectedIndex = 1;
            Assert.Equal("Other", provider.GetRequiredService<ProjectService>().GetCurrentProject()!.Name);
            Assert.Equal(scratch + "/other", Field<Label>(form, "_networkLabel").Text);

            // The edited vault keeps its place in the list, so the new name appears at index 1.
            Click(form, "_editButton", dialog => FillProjectDialog(dialog, "Renamed", scratch + "/other", scratch + "/local2"));
            Assert.Equal(new[] { "Notes", "Renamed" }, VaultNames(form));

            // Answering No leaves both vaults in place; only Yes removes the selected one.
            Click(form, "_deleteButton", Answer(DialogResult.No));
            Assert.Equal(2, VaultNames(form).Length);
            Click(form, "_deleteButton", Answer(DialogResult.Yes));
            Assert.Equal(new[] { "Notes" }, VaultNames(form));
            form.Close();
        }
    }

    /// <summary>
    /// A share with notes in a subfolder, an empty local folder, and a vault for them that opens
    /// the editor script; the main window is shown for it.
    /// </summary>
    private static (ServiceProvider Provider, MainForm Form, string Share, string Local) OpenVault(string scratch, string? launchAppName = null, int editorSeconds = 0)
    {
        // The file in a subfolder lets tests check that the copy descends into subfolders, not
        // just the top level.
        var share = Path.Combine(scratch, "share");
        var local = Path.Combine(scratch, "local");
        Directory.CreateDirectory(Path.Combine(share, "sub"));
        Directory.CreateDirectory(local);
        File.WriteAllText(Path.Combine(share, "a.md"), "old");
        File.WriteAllText(Path.Combine(share, "sub", "b.md"), "b");
        var tools = Directory.CreateDirectory(Path.Combine(scratch, "tools")).FullName;
        // The script gets its own tools folder, where the tests later read args.txt to see which
        // path the editor was started with; editorSeconds keeps it running for that long.
        var editor = WriteEditor(tools, "editor", editorSeconds);
        var provider = BuildServices();
        // The vault is added before the window is resolved, so the window shows it as soon as it
        // appears.
        provider.GetRequiredService<ProjectService>().AddProject(new ProjectInfo
        {
            Name = "Notes",
            NetworkVault = share,
            LocalVault = local,
            LaunchCommand = editor.Command,
            LaunchAppName = launchAppName,
            LaunchArguments = editor.Arguments
        });
        var form = provider.GetRequiredService<MainForm>();
        form.Show();
        return (provider, form, share, local);
    }

    [Fact]
    public void Check_out_locks_copies_and_opens_and_check_in_brings_the_notes_back()
    {
        var scratch = Reset();
        var (provider, form, share, local) = OpenVault(scratch);
        using (provider)
        {
            // One click takes the lock for the current user, copies the share into the local
            // folder and starts the editor on the local folder.
            Click(form, "_checkOutButton");
            var lockInfo = provider.GetRequiredService<LockService>().GetLock()!;
            Assert.Equal(Environment.UserName, lockInfo.User);
            Assert.Equal("b", File.ReadAllText(Path.Combine(local, "sub", "b.md")));
            // The editor runs as its own process, so the test polls until its output file exists.
            Assert.True(WaitFor(() => File.Exists(Path.Combine(scratch, "tools", "args.txt"))));
            Assert.Equal(local, File.ReadAllText(Path.Combine(scratch, "tools", "args.txt")).Trim());
            Assert.True(Field<Button>(form, "_checkInButton").Enabled);

            // A failed copy back keeps the lock.
            Directory.Move(local, local + ".away");
            // Moving the local folder aside makes the copy-back source missing; the window names
            // the share in its failure message and Lock.json stays.
            Assert.Contains(Loc.T("Main_Msg_CheckInFailed", share), Click(form, "_checkInButton"));
            Assert.True(File.Exists(Path.Combine(share, "Lock.json")));
            Directory.Move(local + ".away", local);

            // After a real change, check in copies it back, raises the version from 0 to 1,
            // appends a history line ending with user, machine and "Version 1", removes the lock,
            // and adds that line to the history list.
            File.WriteAllText(Path.Combine(local, "a.md"), "changed");
            Click(form, "_checkInButton");
            Assert.Equal("changed", File.ReadAllText(Path.Combine(share, "a.md")));
            Assert.Equal("1", File.ReadAllText(Path.Combine(share, "Version.txt")).Trim());
            Assert.EndsWith($" {Environment.UserName} {Environment.MachineName} Version 1", File.ReadLines(Path.Combine(share, "History.log")).Last());
            Assert.False(File.Exists(Path.Combine(share, "Lock.json")));
            Assert.Contains(File.ReadLines(Path.Combine(share, "History.log")).Last(), Field<ListBox>(form, "_historyListBox").Items.Cast<string>());

            // J10: each message of the window is in today's log file too.
            var log = File.ReadAllText(provider.GetRequiredService<LoggingService>().GetTodayLogFile());
            // The checked-in message carries the vault name and the new version 1.
            Assert.Contains(Loc.T("Main_Msg_CheckedIn", "Notes", 1), log);
            form.Close();
        }
    }

    [Fact]
    public void Check_out_is_refused_while_someone_else_holds_a_live_lock()
    {
        var scratch = Reset();
        var (provider, form, share, local) = OpenVault(scratch);
        using (provider)
        {
            // A lock held by another user with a heartbeat of now is live, since it is nowhere
            // near the timeout.
            var now = DateTime.UtcNow.ToString("O");
            File.WriteAllText(Path.Combine(share, "Lock.json"), $"{{\"User\":\"bob\",\"Computer\":\"PC7\",\"StartTime\":\"{now}\",\"LastHeartbeat\":\"{now}\",\"Version\":0}}");
            var texts = Click(form, "_checkOutButton");
            Assert.Contains(Loc.T("Main_Msg_LockedBy", "bob", "PC7"), texts);
            // The refused check out copied nothing and left the other user's lock file untouched.
            Assert.Empty(Directory.GetFiles(local));
            Assert.Equal("bob", provider.GetRequiredService<LockService>().GetLock()!.User);

            // A missing share folder holds no lock: the check out fails instead of naming a holder.
            Directory.Move(share, share + ".gone");
            Assert.Contains(Loc.T("Main_Msg_CheckOutFailed", share), Click(form, "_checkOutButton"));
            // The local folder stays empty after this failure as well.
            Assert.Empty(Directory.GetFileSystemEntries(local));
            form.Close();
        }
    }

    [Fact]
    public void The_vault_is_checked_in_by_itself_when_the_editor_ends()
    {
        var scratch = Reset();
        // A one-second refresh lets the window notice the editor's end quickly; the script keeps
        // running for four seconds.
        WriteSettings("{\"RefreshIntervalSeconds\": 1}");
        var (provider, form, share, local) = OpenVault(scratch, launchAppName: "editor", editorSeconds: 4);
        using (provider)
        {
            Click(form, "_checkOutButton");
            Assert.True(File.Exists(Path.Combine(share, "Lock.json")));
            File.WriteAllText(Path.Combine(local, "new.md"), "new");
            var launcher = provider.GetRequiredService<LauncherService>();
            // Two seconds in, past the first ticks, the editor is still running, so the lock must
            // still be held.
            var pastFirstTicks = DateTime.Now.AddSeconds(2);
            WaitFor(() => DateTime.Now > pastFirstTicks);
            Assert.True(launcher.IsProcessRunning("editor"));
            Assert.True(File.Exists(Path.Combine(share, "Lock.json")));
            // Once the editor has ended, a later tick checks the vault in by itself: the lock
            // goes, the new file reaches the share and the version becomes 1.
            Assert.True(WaitFor(() => !File.Exists(Path.Combine(share, "Lock.json"))));
            Assert.False(launcher.IsProcessRunning("editor"));
            Assert.Equal("new", File.ReadAllText(Path.Combine(share, "new.md")));
            Assert.Equal("1", File.ReadAllText(Path.Combine(share, "Version.txt")).Trim());
            form.Close();
        }
    }

    [Fact]
    public void Status_shows_version_lock_holder_with_stale_mark_and_the_last_ten_history_lines()
    {
        var scratch = Reset();
        var (provider, form, share, _) = OpenVault(scratch);
        using (provider)
        {
            // Version 7, twelve history lines, and a heartbeat 481 minutes old, one minute past
            // the default 480-minute timeout, so the lock counts as stale.
            File.WriteAllText(Path.Combine(share, "Version.txt"), "7");
            File.WriteAllLines(Path.Combine(share, "History.log"), Enumerable.Range(1, 12).Select(i => $"line {i}"));
            var old = DateTime.UtcNow.AddMinutes(-481).ToString("O");
            File.WriteAllText(Path.Combine(share, "Lock.json"), $"{{\"User\":\"bob\",\"Computer\":\"PC7\",\"StartTime\":\"{old}\",\"LastHeartbeat\":\"{old}\"}}");
            // RefreshStatus is called directly so the labels update without waiting for the timer.
            Invoke(form, "RefreshStatus");

            Assert.Equal("7", Field<Label>(form, "_versionLabel").Text);
            var lockText = Field<Label>(form, "_lockLabel").Text;
            // The held text is built with empty placeholders here, so only its first word is
            // compared, together with the computer name and the stale mark at its end.
            Assert.StartsWith(Loc.T("Main_Lock_Held", "bob", "PC7", "", "").Split(' ')[0], lockText);
            Assert.Contains("PC7", lockText);
            Assert.EndsWith(Loc.T("Main_Lock_Stale"), lockText);
            Assert.Equal(Enumerable.Range(3, 10).Select(i => $"line {i}"), Field<ListBox>(form, "_historyListBox").Items.Cast<string>());
            // Check in stays off while another user holds the lock, even though that lock is
            // stale.
            Assert.False(Field<Button>(form, "_checkInButton").Enabled);
            form.Close();
        }
    }

    [Fact]
    public void Upload_copies_the_local_folder_to_a_new_share_folder_after_confirmation()
    {
        var scratch = Reset();
        var (provider, form, share, local) = OpenVault(scratch);
        using (provider)
        {
            var project = provider.GetRequiredService<ProjectService>().GetCurrentProject()!;
            // The current project is pointed at a share folder that does not exist yet, so the
            // upload has to create it.
            project.NetworkVault = Path.Combine(scratch, "new", "share");
            Directory.CreateDirectory(Path.Combine(local, "sub"));
            File.WriteAllText(Path.Combine(local, "sub", "n.md"), "n");

            // With No nothing is created; with Yes the local tree, subfolders included, lands in
            // the new share folder.
            Click(form, "_uploadButton", Answer(DialogResult.No));
            Assert.False(Directory.Exists(project.NetworkVault));
            Click(form, "_uploadButton", Answer(DialogResult.Yes));
            Assert.Equal("n", File.ReadAllText(Path.Combine(project.NetworkVault, "sub", "n.md")));
            form.Close();
        }
    }

    [Fact]
    public void Started_for_the_tray_the_window_stays_hidden_until_opened_from_the_tray()
    {
        Reset();
        using var provider = BuildServices();
        var form = provider.GetRequiredService<MainForm>();
        // The flag has to be set before Show; DoEvents lets the window hide itself before the
        // check.
        form.StartInTray = true;
        form.Show();
        Application.DoEvents();
        Assert.False(form.Visible);
        Assert.True(Field<NotifyIcon>(form, "_notifyIcon").Visible);

        // Opening from the tray makes the hidden window visible again.
        Invoke(form, "ShowFromTray");
        Assert.True(form.Visible);
        form.Close();
    }

    [Fact]
    public void The_window_reopens_where_it_was_closed()
    {
        Reset();
        // On first show the stored size is 800 by 600; the bounds set afterwards (60, 50, 760,
        // 560) must be written on close and restored by the next provider.
        WriteSettings("{\"WindowLeft\": 40, \"WindowTop\": 30, \"WindowWidth\": 800, \"WindowHeight\": 600}");
        using (var provider = BuildServices())
        {
            var form = provider.GetRequiredService<MainForm>();
            form.Show();
            Assert.Equal(new System.Drawing.Size(800, 600), form.Size);
            form.Bounds = new System.Drawing.Rectangle(60, 50, 760, 560);
            form.Close();
        }
        using (var provider = BuildServices())
        {
            var form = provider.GetRequiredService<MainForm>();
            form.Show();
            Assert.Equal(new System.Drawing.Rectangle(60, 50, 760, 560), form.Bounds);
            form.Close();
        }
    }

    [Fact]
    public void At_start_old_logs_are_removed_and_todays_entries_are_shown()
    {
        Reset();
        // A log dated 31 days back and today's log with one entry are in place before start.
        Directory.CreateDirectory(LogsDirectory);
        var oldLog = Path.Combine(LogsDirectory, "Log_2020-01-01.txt");
        File.WriteAllText(oldLog, "old");
        File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-31));
        File.WriteAllText(Path.Combine(LogsDirectory, $"Log_{DateTime.Now:yyyy-MM-dd}.txt"), "earlier today\n");

        using var provider = BuildServices();
        var form = provider.GetRequiredService<MainForm>();
        // The old log is already gone and today's entry is listed once the window is resolved,
        // before it is ever shown.
        Assert.False(File.Exists(oldLog));
        Assert.Equal("earlier today", Field<ListBox>(form, "_logListBox").Items[0]);
        form.Close();
    }
}
