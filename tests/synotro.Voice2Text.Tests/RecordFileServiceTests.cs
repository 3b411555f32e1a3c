using System;
using System.IO;
using System.Linq;
using synotro.Voice2Text.Models;
using Reactive.Bindings;
using Xunit;

namespace synotro.Voice2Text.Tests;

public class RecordFileServiceTests
{
    private readonly TestProgram _p = new();

    [Fact]
    public void RecentFilesKeepStampedChannelFilesAndLatestTakesEveryChannelOfTheNewestStamp()
    {
        // X prefix, a short stamp ("O2024") and month 13 must all be left out.
        _p.Wav("O20240105102030.wav", (true, 0.5));
        _p.Wav("O20240106090000.wav", (true, 1));
        _p.Wav("I20240106090000.wav", (true, 1));
        _p.Wav("X20240107090000.wav", (true, 1));
        _p.Wav("O2024.wav", (true, 1));
        _p.Wav("O20241340102030.wav", (true, 1));

        _p.Files.RecentFilesUpdate();

        // Newest stamp first; both channels of a stamp are listed.
        Assert.Equal(new[] { "20240106090000", "20240106090000", "20240105102030" },
            _p.Files.RecentFiles.Select(f => Path.GetFileNameWithoutExtension(f.FullPath.Value)[1..]));
        Assert.Equal(new[] { "I20240106090000.wav", "O20240106090000.wav" },
            _p.Files.TargetFiles.Select(f => Path.GetFileName(f.FullPath.Value)).OrderBy(x => x));
        // Of the latest pair, only the first is checked.
        Assert.Equal(new[] { true, false }, _p.Files.TargetFiles.Select(f => f.Selected.Value));
        // Durations are read from the files: 1 s each.
        Assert.All(_p.Files.TargetFiles, f => Assert.Equal(1.0, f.TotalSeconds.Value, 3));
    }

    [Fact]
    public void MergeFilesInterleavesChannelsByTimeWithTheirTags()
    {
        var o = _p.Text("O1-2.txt", "00:00:00 - 00:00:01 one", "00:00:05 - 00:00:06 three");
        var i = _p.Text("I1-2.txt", "00:00:02 - 00:00:03 two");

        // The merged name is "M" plus the first file's name, placed in the same folder.
        var merged = _p.Files.MergeFiles(new[] { o, i });

        Assert.Equal(Path.Combine(_p.Folder, "MO1-2.txt"), merged);
        // Lines are ordered by start time and tagged with the first letter of their source file's
        // name.
        Assert.Equal(new[] { "00:00:00 - 00:00:01 [O]one", "00:00:02 - 00:00:03 [I]two", "00:00:05 - 00:00:06 [O]three" },
            File.ReadAllLines(merged));
        // Any empty path in the input gives an empty result.
        Assert.Equal(string.Empty, _p.Files.MergeFiles(new[] { o, "" }));
    }

    [Fact]
    public void LoadTextFileGroupsLinesByKeyAndSaveTextFileWritesTheSameSegments()
    {
        // Lines with the same time range join one segment, and a line without a range joins the
        // one before it.
        var file = _p.Text("t.txt", "00:00:01 - 00:00:02 a", "00:00:01 - 00:00:02 b", "free", "00:00:03 - 00:00:04 c", "00:00:05 - 00:00:06 d");

        var segments = _p.Files.LoadTextFile(file);

        // Take(3) because a trailing segment may follow.
        Assert.Equal(new[] { "00:00:01|00:00:02|a\nb\nfree", "00:00:03|00:00:04|c", "00:00:05|00:00:06|d" },
            segments.Take(3).Select(s => $"{s.Start.Value}|{s.End.Value}|{s.Contents.Value.Replace(Environment.NewLine, "\n")}"));

        _p.Files.SaveTextFile(file, segments.ToList());
        // Saving and reloading must reproduce the same segments.
        Assert.Equal(segments.Select(s => $"{s.Start.Value}|{s.End.Value}|{s.Contents.Value}"),
            _p.Files.LoadTextFile(file).Select(s => $"{s.Start.Value}|{s.End.Value}|{s.Contents.Value}"));
    }

    [Fact]
    public void FindTargetTellsSpecificLatestOrHistory()
    {
        var older = _p.Wav("O20240105102030.wav", (true, 0.5));
        var newer = _p.Wav("I20240106090000.wav", (true, 0.5));
        var olderText = _p.Text("O20240105102030-20240105110000.txt", "00:00:00 - 00:00:01 a");
        var newerText = _p.Text("I20240106090000-20240106100000.txt", "00:00:00 - 00:00:01 b");

        _p.Files.RecentTextFilesUpdate();

        // The latest transcript is the one from the newest stamp.
        Assert.Equal(newerText, _p.Files.LatestTextFile.RelationFile.Value);

        // The newest pair gives L, an older matching pair gives H and checks its row, and a
        // mismatched pair gives S.
        Assert.Equal("L", _p.Files.FindTarget(newer, newerText));
        Assert.Equal("H", _p.Files.FindTarget(older, olderText));
        Assert.True(_p.Files.RecentTextFiles[1].Selected.Value);
        Assert.Equal("S", _p.Files.FindTarget(older, newerText));
    }
}
