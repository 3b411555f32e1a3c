using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using synotro.CommonDialogService.Services;
using synotro.Voice2Text.Properties;
using synotro.Voice2Text.ViewModels;
using Xunit;

namespace synotro.Voice2Text.Tests;

/// <summary>
/// Each test gets its own TestProgram, so its folder and messages do not carry over.
/// </summary>
public class RecognizeTests
{
    private readonly TestProgram _p = new();

    public RecognizeTests()
    {
        // The key and region are set so validation passes; one test removes the key.
        _p.Config.SetItem("AzureKey", "key");
        _p.Config.SetItem("AzureEndpointPlace", "japaneast");
    }

    private RecognizeViewModel NewPage()
    {
        var vm = new RecognizeViewModel(_p.Logger, _p.Config, _p.Info, _p.Commands, _p.Files, _p.Sound, _p.Speech);
        vm.OnNavigatedTo(null);
        // Selects a target so ExecuteCommand has a file to work on.
        if (vm.TargetFiles.Count > 0) vm.SelectedItem.Value = vm.TargetFiles[0];
        return vm;
    }

    private static void Run(RecognizeViewModel vm)
    {
        using var done = new ManualResetEventSlim();
        // Skip(1) drops the current value sent on subscribe, so only the return to idle after this
        // run sets the event.
        using var _ = vm.IsRecognizeBusy.Skip(1).Where(busy => !busy).Subscribe(_ => done.Set());
        vm.ExecuteCommand.Execute(null);
        Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
    }

    private void TwoChannels()
    {
        _p.Wav("O20240106090000.wav", (true, 1), (false, 2), (true, 1));
        _p.Wav("I20240106090000.wav", (false, 1.5), (true, 1), (false, 1));
    }

    [Fact]
    public void RecognizeWritesOneTranscriptPerChannelAndMergesThem()
    {
        TwoChannels();
        var vm = NewPage();

        Run(vm);

        // Transcripts land in the parent of the recordings folder; the merged result is excluded,
        // leaving one per channel.
        var transcripts = Directory.GetFiles(Path.GetDirectoryName(_p.Folder), "*.txt")
            .Where(f => f != vm.ResultFile.Value).Select(File.ReadAllLines).ToList();
        Assert.Equal(2, transcripts.Count);
        Assert.Contains(new[] { "00:00:00 - 00:00:01 ja-JP 1.00s", "00:00:03 - 00:00:04 ja-JP 1.00s" }, transcripts);
        Assert.Contains(new[] { "00:00:01 - 00:00:02 ja-JP 1.00s" }, transcripts);
        // The first 19 characters are the time range "00:00:00 - 00:00:01"; the rest of each line
        // is not checked.
        Assert.Equal(new[] { "00:00:00 - 00:00:01", "00:00:01 - 00:00:02", "00:00:03 - 00:00:04" },
            File.ReadAllLines(vm.ResultFile.Value).Select(l => l[..19]));
        Assert.Equal(string.Format(Resources.msgResultFileIs, vm.ResultFile.Value), _p.LatestMessage);
        // The speech service's target list is emptied after a run.
        Assert.Empty(_p.Speech.TargetFiles);
    }

    [Fact]
    public void RecognizeNeedsTheKeyAndReportsAnUnreadableFile()
    {
        TwoChannels();
        // Without the key, execute stops at validation and writes no transcript.
        _p.Config.Items.Remove("AzureKey");
        var vm = NewPage();
        vm.ExecuteCommand.Execute(null);
        Assert.Equal(string.Format(Resources.AppInfoServiceNotEntry, Resources.SettingsPageAzureText), _p.LatestMessage);
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(_p.Folder), "*.txt"));

        _p.Config.SetItem("AzureKey", "key");
        // A text file with a .wav name, chosen through Specific, makes recognition fail with a
        // reason.
        var broken = _p.Text("broken.wav", "not a wave file");
        var settings = new RecognizeSettingsViewModel(_p.Logger, _p.Config, _p.Files, new CommonFileDialogServiceWithWindowsAPICodePack());
        settings.SpecificFile.Value = broken;
        settings.IsSpecific.Value = true;
        vm.SelectedItem.Value = vm.TargetFiles[0];
        Run(vm);

        Assert.False(_p.Speech.Success.Value);
        Assert.NotEmpty(_p.Speech.ErrorReason.Value);
        // The error reason becomes the notification message.
        Assert.Equal(_p.Speech.ErrorReason.Value, _p.LatestMessage);
    }

    [Fact]
    public void CancelDuringARunLeavesNoMergedFile()
    {
        TwoChannels();
        var vm = NewPage();
        // Cancels as soon as the first non-empty sentence arrives.
        using var _ = vm.Sentence.Where(s => !string.IsNullOrEmpty(s)).Take(1).Subscribe(_ => vm.CancelCommand.Execute(null));

        Run(vm);

        Assert.True(vm.CancelRecognition.Value);
        Assert.Equal(string.Empty, vm.ResultFile.Value);
        // "M*" matches merged transcripts; a cancelled run leaves none.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(_p.Folder), "M*"));
    }
}
