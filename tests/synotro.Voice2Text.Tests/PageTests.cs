using System;
using System.IO;
using System.Linq;
using synotro.CommonDialogService.Services;
using synotro.Voice2Text.Properties;
using synotro.Voice2Text.ViewModels;
using Xunit;

namespace synotro.Voice2Text.Tests;

public class PageTests
{
    [Fact]
    public void RecordAsksForTheFolderThenForASource()
    {
        // Without SoundsStorage, the first execute must stop at the folder check.
        var p = new TestProgram(withFolder: false);
        var vm = new RecordViewModel(p.Config, p.Info, p.Commands, p.Files, p.Sound);

        vm.OnExecuteCommand.Execute(null);
        Assert.Equal(string.Format(Resources.AppInfoServiceNotEntry, Resources.SettingsPageFolderText), p.LatestMessage);
        // Flyouts is static and is cleared by the TestProgram constructor, so this records only
        // the requests made in this test.
        Assert.Equal(new[] { "Notification" }, TestProgram.Flyouts);

        // With a folder but both sources off, the next check fails with msgMustCheck.
        p.Config.SetItem("SoundsStorage", p.Folder);
        vm.UseLineOut.Value = false;
        vm.UseMicrophone.Value = false;
        vm.OnExecuteCommand.Execute(null);
        Assert.Equal(Resources.msgMustCheck, p.LatestMessage);
    }

    [Fact]
    public void RecognizeSettingsTargetsTheCheckedHistoryFilesOrTheLatestRecording()
    {
        var p = new TestProgram();
        p.Wav("O20240105102030.wav", (true, 0.5));
        p.Wav("I20240105102030.wav", (true, 0.5));
        p.Wav("O20240106090000.wav", (true, 0.5));
        p.Wav("I20240106090000.wav", (true, 0.5));
        var vm = new RecognizeSettingsViewModel(p.Logger, p.Config, p.Files, new CommonFileDialogServiceWithWindowsAPICodePack());

        vm.RecentFiles[1].Selected.Value = true;
        vm.RecentFiles[3].Selected.Value = true;
        vm.ListBoxSelectionChangedCommand.Execute(null);
        // Targets follow the checked rows in list order: rows 1 and 3.
        Assert.Equal(new[] { vm.RecentFiles[1].FullPath.Value, vm.RecentFiles[3].FullPath.Value },
            p.Files.TargetFiles.Select(f => f.FullPath.Value));

        // 画面のラジオボタンは一つだけが選ばれる。Latest に戻してからチェックを外しても対象は変わらない
        vm.IsLatest.Value = false;
        vm.IsHistory.Value = false;
        // Switching back to Latest must ignore the history checks that are cleared afterwards.
        vm.IsLatest.Value = true;
        vm.RecentFiles[1].Selected.Value = false;
        vm.RecentFiles[3].Selected.Value = false;
        vm.ListBoxSelectionChangedCommand.Execute(null);
        // Latest takes both channels of the newest stamp. Sorted by name because their order is
        // not part of the rule.
        Assert.Equal(new[] { "I20240106090000.wav", "O20240106090000.wav" },
            p.Files.TargetFiles.Select(f => Path.GetFileName(f.FullPath.Value)).OrderBy(x => x));
    }

    /// <summary>
    /// Builds the Confirm page over the same services each test uses.
    /// </summary>
    private static ConfirmViewModel NewConfirm(TestProgram p)
        => new(p.Logger, p.Config, p.Info, p.Commands, p.Files, p.Sound, p.Speech);

    [Fact]
    public void ConfirmLoadsTheLatestTranscriptEditsItsLinesAndSavesThem()
    {
        var p = new TestProgram();
        p.Wav("O20240106090000.wav", (true, 2));
        var text = p.Text("O20240106090000-20240106100000.txt", "00:00:00 - 00:00:01 one", "00:00:01 - 00:00:02 two");

        var vm = NewConfirm(p);
        // Two transcript lines give two segments plus a trailing empty one. The slider value of
        // 2.0 matches the 2 s recording.
        Assert.Equal(new[] { "one", "two", "" }, vm.TextFileContents.Select(t => t.Contents.Value));
        Assert.Equal(2.0, vm.SliderValue.Value, 3);

        // Inserting after the first segment gives one, blank, two, empty.
        vm.InsertCommand.Execute(vm.TextFileContents[0]);
        vm.TextFileContents[1].Contents.Value = "inserted";
        // Deleting the segment that held "two" leaves its time range with empty text, as the third
        // saved line shows.
        vm.DeleteCommand.Execute(vm.TextFileContents[2]);
        vm.SaveCommand.Execute(null);

        Assert.Equal(new[] { "00:00:00 - 00:00:01 one", "inserted", "00:00:01 - 00:00:02 " }, File.ReadAllLines(text));
        // "inserted" is saved without a time range, so on reload it joins the segment before it.
        Assert.Equal("one" + Environment.NewLine + "inserted", p.Files.LoadTextFile(text)[0].Contents.Value);
    }

    [Fact]
    public void ConfirmShowsAndSavesTheFirstOfSeveralHistoryTranscripts()
    {
        var p = new TestProgram();
        p.Wav("O20240105102030.wav", (true, 1));
        p.Wav("O20240106090000.wav", (true, 1));
        var older = p.Text("O20240105102030-20240105110000.txt", "00:00:00 - 00:00:01 older");
        var newer = p.Text("O20240106090000-20240106100000.txt", "00:00:00 - 00:00:01 newer");
        var settings = new ConfirmSettingsViewModel(p.Logger, p.Config, p.Files, new CommonFileDialogServiceWithWindowsAPICodePack());
        var vm = NewConfirm(p);

        // With both history transcripts checked, only the first, the newer one, is shown and
        // saved.
        settings.RecentTextFiles[0].Selected.Value = true;
        settings.RecentTextFiles[1].Selected.Value = true;
        settings.ListBoxSelectionChangedCommand.Execute(null);
        Assert.Equal(new[] { "newer", "" }, vm.TextFileContents.Select(t => t.Contents.Value));
        vm.SaveCommand.Execute(null);
        Assert.Equal("00:00:00 - 00:00:01 newer", File.ReadAllLines(newer)[0]);
        // The older transcript is left untouched on disk.
        Assert.Equal(new[] { "00:00:00 - 00:00:01 older" }, File.ReadAllLines(older));
        // Selecting and saving must not dispose the listed items.
        Assert.All(p.Files.RecentTextFiles, f => Assert.False(f.Description.IsDisposed));

        // Clearing IsLatest before setting it again makes the final set a real change.
        settings.IsHistory.Value = false;
        settings.IsLatest.Value = false;
        settings.IsLatest.Value = true;
        settings.RecentTextFiles[0].Selected.Value = false;
        settings.RecentTextFiles[1].Selected.Value = false;
        settings.ListBoxSelectionChangedCommand.Execute(null);
        // With no checks left, only the latest transcript is targeted.
        Assert.Equal(newer, Assert.Single(p.Files.TargetTextFiles).RelationFile.Value);
    }

    [Fact]
    public void ConfirmSettingsListsATranscriptWrittenAfterItWasBuilt()
    {
        var p = new TestProgram();
        p.Wav("O20240106090000.wav", (true, 1));
        var vm = new ConfirmSettingsViewModel(p.Logger, p.Config, p.Files, new CommonFileDialogServiceWithWindowsAPICodePack());
        var page = NewConfirm(p);
        // Opening the flyout before any transcript exists lists nothing.
        vm.IsOpenChangedCommand.Execute(true);
        Assert.Empty(vm.RecentTextFiles);

        var text = p.Text("O20240106090000-20240106100000.txt", "00:00:00 - 00:00:01 one");
        // The transcript appears only after the Confirm page is navigated to again and the flyout
        // reopened.
        p.Files.RecognizeTime = DateTime.Now;
        page.OnNavigatedTo(null);
        vm.IsOpenChangedCommand.Execute(true);

        Assert.Equal(text, Assert.Single(vm.RecentTextFiles).RelationFile.Value);
    }
}
