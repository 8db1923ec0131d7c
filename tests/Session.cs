/*
 * Runs the player as a user at its console would: a program folder (the shipped one, or a new one
 * with the given event files beside the shipped data), typed commands, the text view and the log.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

sealed class Session : IDisposable
{
    public readonly string Root;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    // Files for events/: a name ending in .gz is written gzipped.
    public Session(params (string name, string text)[] events)
    {
        Root = AppContext.BaseDirectory;
        if (events.Length > 0)
        {
            Root = Path.Combine(Path.GetTempPath(), "program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "events"));
            Directory.CreateSymbolicLink(Path.Combine(Root, "Program_Data"), Path.Combine(AppContext.BaseDirectory, "Program_Data"));
            foreach (var (name, text) in events)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                using var file = File.Create(Path.Combine(Root, "events", name));
                using Stream stream = name.EndsWith(".gz") ? new GZipStream(file, CompressionMode.Compress) : file;
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        Console.SetOut(log);
        Player.Start(Root);
    }

    // Runs the commands (one per line) and gives what they print.
    public string Run(string commands)
    {
        var output = new StringWriter();
        foreach (string line in commands.Split('\n'))
        {
            Player.Execute(line, output);
        }
        return output.ToString();
    }

    public string Log => log.ToString();

    // A binary file for events/ (before the viewer scene reads the folder).
    public void Write(string name, byte[] bytes) => File.WriteAllBytes(Path.Combine(Root, "events", name), bytes);

    public static T Get<T>(string path) => Player.Find(path).GetComponent<T>();

    public void Dispose()
    {
        Console.SetOut(console);
        Assert.Empty(Engine.exceptions);
        if (Root != AppContext.BaseDirectory) Directory.Delete(Root, true);
    }
}
