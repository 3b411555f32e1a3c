using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using synotro.CommonDialogService.Services.ApiPack;
using synotro.Voice2Text.Core.Services;
using Xunit;

namespace synotro.Voice2Text.Tests;

/// <summary>
/// Exercises the library services directly, without a running WPF application.
/// </summary>
public class LibraryTests
{
    [Fact]
    public void DialogFilterPairsLabelsWithPatternsInOrder()
    {
        // The four parts pair up in order as label and pattern, giving two filters.
        var filters = ApiPackDialogFilterCreator.Create("Text|*.txt|All|*.*");

        Assert.Equal(new[] { "Text:*.txt", "All:*.*" }, filters.Select(f => $"{f.DisplayName}:{f.ExtensionList}"));
        // An odd number of parts (three here) leaves a label with no pattern and throws.
        Assert.Throws<ArgumentException>(() => ApiPackDialogFilterCreator.Create("Text|*.txt|All"));
    }

    [Fact]
    public void WavFileDurationComesFromTheFile()
    {
        var p = new TestProgram();
        // 1 s of tone plus 1.5 s of silence gives 2.5 s, so silence counts toward the duration.
        // The comparison is to 3 decimal places.
        Assert.Equal(2.5, p.Sound.GetWavFileDuration(p.Wav("a.wav", (true, 1), (false, 1.5))).TotalSeconds, 3);
    }

    [Fact]
    public async System.Threading.Tasks.Task AFailedConversionIsReportedAndLeavesTheServiceIdle()
    {
        var p = new TestProgram();
        var wav = p.Wav("O20240106090000.wav", (true, 1));
        // The failure this test sets up is a file already present at the .bak path.
        File.WriteAllText(Path.ChangeExtension(wav, "bak"), "left over");

        Assert.False(await p.Sound.ConvertWavFormat(wav, 8000, 16, 1));
        Assert.False(p.Sound.IsConvertingBusy.Value);
        Assert.NotEmpty(p.Sound.ErrorReason);
    }

    [Fact]
    public void FileServiceReadsBackWhatItSavedAndDefaultForAMissingFile()
    {
        // The "config" folder is not created beforehand, so Save must create it.
        var folder = Path.Combine(Directory.CreateTempSubdirectory("v2t").FullName, "config");
        var service = new FileService();

        service.Save(folder, "p.json", new Dictionary<string, string> { ["SoundsStorage"] = @"C:\rec", ["Theme"] = "Dark" });

        var read = service.Read<System.Collections.IDictionary>(folder, "p.json");
        Assert.Equal(@"C:\rec", read["SoundsStorage"]);
        Assert.Equal("Dark", read["Theme"]);
        // A missing file reads back as null rather than throwing.
        Assert.Null(service.Read<System.Collections.IDictionary>(folder, "missing.json"));
    }
}
