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

    // Aims at a control, at a point of its rectangle ((0, 0) its centre, (1, 1) its top-right corner), and presses Space.
    public void Press(Component control, float u = 0f, float v = 0f)
    {
        var rect = (RectTransform)control.transform;
        Rect r = rect.rect;
        Player.Aim(rect.TransformPoint(new Vector3(r.center.x + u * r.width / 2f, r.center.y + v * r.height / 2f, 0f)));
        Run("key Space");
    }

    public void Press(string path, float u = 0f, float v = 0f) => Press(Player.Find(path).transform, u, v);

    // Presses a slider `fraction` of the way from its left end.
    public void Slide(string path, float fraction) => Press(path, 2f * fraction - 1f);

    public static float Now => TimeManager.instance.GetCurrentTime();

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
