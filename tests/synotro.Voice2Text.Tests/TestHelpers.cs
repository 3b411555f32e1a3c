/*
 * Supplies test doubles and a wired set of services for the view model tests. FakeConfig keeps
 * settings in a dictionary. TestProgram builds the sound, file, speech and info services over a
 * fresh temporary folder. Its module initializer runs once per test assembly, making reactive
 * properties update synchronously and recording the flyout names sent through the shared command.
 * Wav and Text write input files into that folder, and WaitUntil polls for asynchronous results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using System.Threading;
using NAudio.Wave;
using Prism.Commands;
using Prism.Logging;
using Reactive.Bindings;
using synotro.Voice2Text.Contracts.Services;
using synotro.Voice2Text.Core.Services;
using synotro.Voice2Text.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace synotro.Voice2Text.Tests;

/// <summary>Stands in for ApplicationConfigService, which needs a running WPF application.</summary>
public class FakeConfig : IApplicationConfigService
{
    public Dictionary<string, string> Items { get; } = new();

    public string GetCurrentItem(string key) => Items.TryGetValue(key, out var value) ? value : null;

    public bool SetItem(string key, string value)
    {
        // Null is refused with false and leaves any earlier value in place, so GetCurrentItem
        // returns null only for keys that were never set.
        if (value is null) return false;
        Items[key] = value;
        return true;
    }
}

/// <summary>The services joined as App joins them, over a folder of recordings that the test fills.</summary>
public class TestProgram
{
    /// <summary>
    /// It is static so the handler registered once can reach it, and each TestProgram clears it,
    /// which is why tests run one at a time.
    /// </summary>
    public static readonly List<string> Flyouts = new();

    [ModuleInitializer]
    internal static void Initialize()
    {
        // With the immediate scheduler, a property change is visible to subscribers within the
        // same call.
        ReactivePropertyScheduler.SetDefault(ImmediateScheduler.Instance);
        ApplicationCommands.ShowFlyoutCommand.RegisterCommand(new DelegateCommand<string>(name => Flyouts.Add(name)));
    }

    public ILoggerFacade Logger { get; } = new DebugLogger();
    public FakeConfig Config { get; } = new();
    public SoundServiceWithNAudio Sound { get; }
    public RecordFileService Files { get; }
    public ApplicationInfoService Info { get; } = new();
    public ApplicationCommandsProxy Commands { get; } = new();
    public SpeechRecognizeServiceWithAzure Speech { get; }
    public string Folder { get; }

    public TestProgram(bool withFolder = true)
    {
        Flyouts.Clear();
        // Each instance gets its own temporary directory, with a "rec" subfolder created below it.
        Folder = Path.Combine(Directory.CreateTempSubdirectory("v2t").FullName, "rec");
        Directory.CreateDirectory(Folder);
        Sound = new SoundServiceWithNAudio(Logger);
        Speech = new SpeechRecognizeServiceWithAzure(Logger);
        Files = new RecordFileService(Sound) { Logger = Logger };
        if (withFolder)
        {
            // With a folder, the path is written both to config and to the file service, so the
            // two agree.
            Config.SetItem("SoundsStorage", Folder);
            Files.RootFolder = Folder;
        }
    }

    public string LatestMessage => Info.LatestMessage.Value.NotificationMessage.Value;

    /// <summary>Writes an 8 kHz mono WAV: a 440 Hz tone where the part is true, silence where false.</summary>
    public string Wav(string name, params (bool Tone, double Seconds)[] parts)
    {
        var path = Path.Combine(Folder, name);
        using var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1));
        // n counts samples across all parts, so a tone continues its sine phase from one tone part
        // to the next. For example, (true, 0.5) writes (int)(0.5 * 8000) = 4000 samples.
        var n = 0;
        foreach (var (tone, seconds) in parts)
            for (var i = 0; i < (int)(seconds * 8000); i++, n++)
                writer.WriteSample(tone ? 0.5f * (float)Math.Sin(2 * Math.PI * 440 * n / 8000) : 0f);
        return path;
    }

    public string Text(string name, params string[] lines)
    {
        var path = Path.Combine(Folder, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    public static void WaitUntil(Func<bool> condition)
    {
        // The condition is polled every 20 ms, and the assertion fails the test with "timed out"
        // once 20 seconds have passed.
        var end = DateTime.Now.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(20);
        }
    }
}
