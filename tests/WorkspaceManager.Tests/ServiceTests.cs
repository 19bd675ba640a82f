/*
 * Checks the rules for lock, version, sync and launcher through services taken from the program's
 * own provider, on real folders under the scratch path that Reset returns. The lock and version
 * services are pointed at that path before use, and each test sets up its own files and then calls
 * the service directly.
 */
using Microsoft.Extensions.DependencyInjection;
using WorkspaceManager.Services;
using Xunit;
using static WorkspaceManager.Tests.TestApp;

namespace WorkspaceManager.Tests;

/// <summary>
/// The rules that check out and check in rest on, through the services as the program builds them.
/// </summary>
public class ServiceTests
{
    [Fact]
    public void A_live_lock_of_someone_else_is_kept_and_a_stale_or_broken_one_is_taken_over()
    {
        var share = Reset();
        using var provider = BuildServices();
        var locks = provider.GetRequiredService<LockService>();
        // The lock service works on the folder set here, where Lock.json is read and written.
        locks.UpdateNetworkPath(share);

        // A free lock is taken and stored with user, computer, version 4 and a start time that
        // parses back as UTC.
        Assert.True(locks.AcquireLock("bob", "PC7", 4));
        var taken = locks.GetLock()!;
        Assert.Equal(("bob", "PC7", 4), (taken.User, taken.Computer, taken.Version));
        Assert.Equal(DateTimeKind.Utc, DateTime.Parse(taken.StartTime, null, System.Globalization.DateTimeStyles.RoundtripKind).Kind);
        // While that lock is live, another user can neither take it nor release it, and its holder
        // stays.
        Assert.False(locks.AcquireLock("anna", "PC1", 4));
        Assert.False(locks.UnlockQuietly("anna", "PC1"));
        Assert.Equal("bob", locks.GetLock()!.User);

        // A heartbeat 481 minutes old is stale against a 480-minute limit but not against 500, and
        // a stale lock can be taken over.
        File.WriteAllText(Path.Combine(share, "Lock.json"), "{\"User\":\"bob\",\"LastHeartbeat\":\"" + DateTime.UtcNow.AddMinutes(-481).ToString("O") + "\"}");
        Assert.True(locks.IsLockStale(480));
        Assert.False(locks.IsLockStale(500));
        Assert.True(locks.AcquireLock("anna", "PC1", 4));

        // An unreadable heartbeat and a cut-off file are both taken over, so a damaged lock never
        // blocks check out.
        File.WriteAllText(Path.Combine(share, "Lock.json"), "{\"User\":\"bob\",\"LastHeartbeat\":\"yesterday\"}");
        Assert.True(locks.AcquireLock("anna", "PC1", 4));

        File.WriteAllText(Path.Combine(share, "Lock.json"), "{\"User\":\"bob\",\"Comp");
        Assert.True(locks.AcquireLock("anna", "PC1", 4));
        // The holder's own quiet unlock succeeds and removes the file.
        Assert.True(locks.UnlockQuietly("anna", "PC1"));
        Assert.False(locks.LockExists());
    }

    [Fact]
    public void The_version_starts_at_zero_and_an_unreadable_one_is_never_overwritten()
    {
        var share = Reset();
        using var provider = BuildServices();
        var versions = provider.GetRequiredService<VersionService>();
        versions.UpdateNetworkPath(share);

        // With no version file the version is 0 and the first increment gives 1; an unreadable
        // "v1" makes the increment return -1 and leaves the file as it was.
        Assert.Equal(0, versions.GetCurrentVersion());
        Assert.Equal(1, versions.IncrementVersion());
        File.WriteAllText(Path.Combine(share, "Version.txt"), "v1");
        Assert.Equal(-1, versions.IncrementVersion());
        Assert.Equal("v1", File.ReadAllText(Path.Combine(share, "Version.txt")));
    }

    [Fact]
    public void Sync_mirrors_the_tree_and_fails_on_a_missing_source_or_an_empty_share()
    {
        var scratch = Reset();
        var share = Path.Combine(scratch, "share");
        var local = Path.Combine(scratch, "local");
        Directory.CreateDirectory(Path.Combine(share, "sub"));
        using var provider = BuildServices();
        var sync = provider.GetRequiredService<SyncService>();

        // A share holding only an empty subfolder counts as empty, so the copy to local fails.
        Assert.False(sync.SyncNetworkToLocal(share, local));
        File.WriteAllText(Path.Combine(share, "a.md"), "a");
        File.WriteAllText(Path.Combine(share, "sub", "b.md"), "b");
        Assert.True(sync.SyncNetworkToLocal(share, local));
        Assert.Equal("b", File.ReadAllText(Path.Combine(local, "sub", "b.md")));

        // Mirroring deletes locally what has gone from the share.
        File.Delete(Path.Combine(share, "a.md"));
        Assert.True(sync.SyncNetworkToLocal(share, local));
        Assert.False(File.Exists(Path.Combine(local, "a.md")));

        // Local to network copies the local change back to the share.
        File.WriteAllText(Path.Combine(local, "sub", "b.md"), "b2");
        Assert.True(sync.SyncLocalToNetwork(local, share));
        Assert.Equal("b2", File.ReadAllText(Path.Combine(share, "sub", "b.md")));

        // A missing source folder fails in both directions.
        Assert.False(sync.SyncNetworkToLocal(Path.Combine(scratch, "gone"), local));
        Assert.False(sync.SyncLocalToNetwork(Path.Combine(scratch, "gone"), share));
    }

    [Fact]
    public void Upload_leaves_out_excluded_files_and_the_additive_upload_copies_only_matching_ones()
    {
        var scratch = Reset();
        var local = Path.Combine(scratch, "local");
        Directory.CreateDirectory(Path.Combine(local, "sub"));
        File.WriteAllText(Path.Combine(local, "sub", "n.md"), "n");
        File.WriteAllText(Path.Combine(local, "sub", "x.tmp"), "x");
        using var provider = BuildServices();
        var sync = provider.GetRequiredService<SyncService>();

        // The upload creates the destination and leaves out files matching "*.tmp", so only n.md
        // arrives.
        Assert.True(sync.UploadLocalToNetwork(local, Path.Combine(scratch, "first"), "*.tmp"));
        Assert.Equal(new[] { "n.md" }, Directory.GetFiles(Path.Combine(scratch, "first", "sub")).Select(Path.GetFileName));

        var share = Path.Combine(scratch, "share");
        Directory.CreateDirectory(share);
        File.WriteAllText(Path.Combine(share, "kept.md"), "k");
        // The additive upload keeps kept.md, copies only matching *.md files, and returns false
        // when "*.pdf" matches nothing.
        Assert.True(sync.UploadSpecificFiles(local, share, "*.md"));
        Assert.Equal("n", File.ReadAllText(Path.Combine(share, "sub", "n.md")));
        Assert.False(File.Exists(Path.Combine(share, "sub", "x.tmp")));
        Assert.True(File.Exists(Path.Combine(share, "kept.md")));
        Assert.False(sync.UploadSpecificFiles(local, share, "*.pdf"));
    }

    [Fact]
    public void The_workspace_opens_in_the_editor_with_the_quoted_path_appended_or_else_in_explorer()
    {
        var scratch = Reset();
        var editor = WriteEditor(scratch, "editor");
        using var provider = BuildServices();
        var launcher = provider.GetRequiredService<LauncherService>();

        // With the {PATH} placeholder removed from the arguments, the workspace path is still
        // appended, and the script records it in args.txt.
        Assert.True(launcher.OpenWorkspace(scratch, editor.Command, editor.Arguments.Replace(" {PATH}", "")));
        Assert.True(WaitFor(() => File.Exists(Path.Combine(scratch, "args.txt"))));
        Assert.Equal(scratch, File.ReadAllText(Path.Combine(scratch, "args.txt")).Trim());

        // Without a command the folder opens in Explorer; a missing folder fails even when an
        // editor is given.
        Assert.True(launcher.OpenWorkspace(scratch, null));
        Assert.False(launcher.OpenWorkspace(Path.Combine(scratch, "gone"), editor.Command));
    }
}
