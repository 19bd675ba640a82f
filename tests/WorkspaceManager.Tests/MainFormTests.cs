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
    private static void FillProjectDialog(Form dialog, string name, string network, string local)
    {
        Field<TextBox>(dialog, "_projectNameTextBox").Text = name;
        Field<TextBox>(dialog, "_networkVaultTextBox").Text = network;
        Field<TextBox>(dialog, "_localVaultTextBox").Text = local;
        Click(dialog, "_okButton");
    }

    private static string[] VaultNames(MainForm form) =>
        Field<ListBox>(form, "_vaultListBox").Items.Cast<ProjectInfo>().Select(p => p.Name).ToArray();

    [Fact]
    public void Vaults_are_added_edited_chosen_and_deleted_and_kept_in_the_store()
    {
        var scratch = Reset();
        using (var provider = BuildServices())
        {
            var form = provider.GetRequiredService<MainForm>();
            form.Show();

            var texts = WithDialogs(() => Click(form, "_newButton"),
                dialog => FillProjectDialog(dialog, "", "/share", "/local"),
                Answer(DialogResult.OK),
                Answer(DialogResult.Cancel));
            Assert.Contains(Loc.T("Dialog_Msg_NameRequired"), texts);
            Assert.Empty(VaultNames(form));

            WithDialogs(() => Click(form, "_newButton"), dialog => FillProjectDialog(dialog, "Notes", scratch + "/share", scratch + "/local"));
            WithDialogs(() => Click(form, "_newButton"), dialog => FillProjectDialog(dialog, "Other", scratch + "/other", scratch + "/local2"));
            texts = WithDialogs(() => Click(form, "_newButton"), dialog => FillProjectDialog(dialog, "Notes", "/x", "/y"));
            Assert.Contains(Loc.T("Main_Msg_AddFailed", "Notes"), texts);
            Assert.Equal(new[] { "Notes", "Other" }, VaultNames(form));
            form.Close();
        }

        using (var provider = BuildServices())
        {
            var form = provider.GetRequiredService<MainForm>();
            form.Show();
            Assert.Equal(new[] { "Notes", "Other" }, VaultNames(form));

            Field<ListBox>(form, "_vaultListBox").SelectedIndex = 1;
            Assert.Equal("Other", provider.GetRequiredService<ProjectService>().GetCurrentProject()!.Name);
            Assert.Equal(scratch + "/other", Field<Label>(form, "_networkLabel").Text);

            WithDialogs(() => Click(form, "_editButton"), dialog => FillProjectDialog(dialog, "Renamed", scratch + "/other", scratch + "/local2"));
            Assert.Equal(new[] { "Notes", "Renamed" }, VaultNames(form));

            WithDialogs(() => Click(form, "_deleteButton"), Answer(DialogResult.No));
            Assert.Equal(2, VaultNames(form).Length);
            WithDialogs(() => Click(form, "_deleteButton"), Answer(DialogResult.Yes));
            Assert.Equal(new[] { "Notes" }, VaultNames(form));
            form.Close();
        }
    }
}
