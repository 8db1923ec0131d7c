/*
 * The start: does the Unity player's part. It registers and builds the two scenes, runs frames at
 * 60 per second of game time, holds typed keys, axes and buttons, turns the head (the main camera)
 * where it is told to look, and prints a text view of the active hierarchy.
 *
 *   dotnet run --project player -- [program folder] [command file]    (commands otherwise on standard input)
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        string root = AppContext.BaseDirectory;
        TextReader commands = Console.In;
        foreach (string arg in args)
        {
            if (Directory.Exists(arg)) root = arg;
            else commands = File.OpenText(arg);
        }
        Player.Start(root);
        string line;
        while (!Engine.quitRequested && (line = commands.ReadLine()) != null)
        {
            try { Player.Execute(line, Console.Out); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.Out.WriteLine("? " + line.Trim() + ": " + e.Message);
            }
        }
        return 0;
    }
}

public static class Player
{
    public const float FrameRate = 60f;

    // The program folder holds Program_Data (Application.dataPath) and events/.
    public static void Start(string root)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Reset();
        Engine.frameTime = 1f / FrameRate;
        Application.m_DataPath = Path.GetFullPath(Path.Combine(root, "Program_Data")).Replace('\\', '/').TrimEnd('/');
        Engine.RegisterScene(0, "Startup", StartupScene.Create);
        Engine.RegisterScene(1, "BelleII", ViewerScene.Create);
        Engine.LoadScene(0);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.quitRequested; i++) Engine.Step();
    }

    public static void Execute(string line, TextWriter output)
    {
        int hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        int count;
        switch (words[0])
        {
            case "frames":
                Frames(int.Parse(words[1]));
                break;
            case "seconds":
                Frames((int)Math.Round(float.Parse(words[1]) * FrameRate));
                break;
            case "key":
                count = words.Length > 2 ? int.Parse(words[2]) : 1;
                var keys = words[1].Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToList();
                keys.ForEach(k => Input.heldKeys.Add(k));
                Frames(count);
                keys.ForEach(k => Input.heldKeys.Remove(k));
                Frames(1);
                break;
            case "axis":
                int v = 2; // an axis name may hold spaces ("Mouse X"): the value is the first number after it
                while (!float.TryParse(words[v], out _)) v++;
                string axis = string.Join(" ", words, 1, v - 1);
                count = words.Length > v + 1 ? int.Parse(words[v + 1]) : 1;
                Input.heldAxes[axis] = float.Parse(words[v]);
                Frames(count);
                Input.heldAxes.Remove(axis);
                Frames(1);
                break;
            case "button":
                count = words.Length > 2 ? int.Parse(words[2]) : 1;
                Input.heldButtons.Add(words[1]);
                Frames(count);
                Input.heldButtons.Remove(words[1]);
                Frames(1);
                break;
            case "aim": // a path may hold spaces ("Dropdown List/Viewport/Content/Item 0: label")
                Aim(float.TryParse(words[1], out _) ? new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3])) : Centre(Find(string.Join(" ", words.Skip(1)))));
                break;
            case "type": // text typed on the keyboard, into the input field clicked last
                Input.typedText = line.Trim().Substring(5);
                Frames(1);
                Input.typedText = "";
                break;
            case "mocap": // the motion-capture client's pose of a rigid body: position, then rotation x y z w
                float[] pose = words.Skip(2).Select(float.Parse).ToArray();
                foreach (var body in Engine.FindComponents<DiegeticMenuRigidBodyController>().Where(b => b.rbName == words[1]).ToList())
                {
                    body.SetMenuTransformFromMocap(new Vector3(pose[0], pose[1], pose[2]), new Quaternion(pose[3], pose[4], pose[5], pose[6]));
                }
                Frames(1);
                break;
            case "focus": // the headset runtime reports a change of focus only
                if (Engine.focused == (words[1] == "on")) break;
                Engine.focused = words[1] == "on";
                OVRManager.SetInputFocus(Engine.focused);
                break;
            case "show":
                output.Write(Show(words.Length > 1 ? string.Join(" ", words.Skip(1)) : null));
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                throw new FormatException("unknown command");
        }
    }

    // Turns the head (the main camera) to look at a world point.
    public static void Aim(Vector3 target)
    {
        Transform head = Camera.main.transform;
        head.rotation = Quaternion.LookRotation(target - head.position, Vector3.up);
    }

    // An object by its path of names from a root, e.g. "Player/CameraRig/TrackingSpace".
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        foreach (GameObject go in Engine.AllObjects)
        {
            if (go.transform.parent == null && go.name == names[0])
            {
                Transform t = names.Length == 1 ? go.transform : go.transform.Find(string.Join("/", names.Skip(1)));
                if (t != null) return t.gameObject;
            }
        }
        throw new ArgumentException("no object " + path);
    }

    public static Vector3 Centre(GameObject go)
    {
        if (go.transform is RectTransform rect)
        {
            Rect r = rect.rect;
            return rect.TransformPoint(new Vector3(r.center.x, r.center.y, 0f));
        }
        return go.transform.position;
    }

    // The text view: the active hierarchy with each object's texts, colours, control values and
    // render states; under a path, also world positions and each particle's position.
    public static string Show(string path)
    {
        var text = new StringBuilder();
        text.AppendFormat("== frame {0}, time {1:F2} s, scene {2}\n", Time.frameCount, Time.time, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        if (path != null)
        {
            Describe(Find(path).transform, 0, true, text);
            return text.ToString();
        }
        foreach (GameObject go in Engine.AllObjects.ToArray())
        {
            if (go.transform.parent == null) Describe(go.transform, 0, false, text);
        }
        return text.ToString();
    }

    static void Describe(Transform t, int depth, bool detailed, StringBuilder text)
    {
        if (!t.gameObject.activeInHierarchy) return;
        text.Append(' ', depth * 2).Append(t.name);
        if (detailed) text.Append(" @").Append(t.position);
        foreach (Component c in t.gameObject.GetComponents<Component>())
        {
            string state = State(c);
            if (state != null) text.Append(" | ").Append(state);
        }
        text.Append('\n');
        var system = t.GetComponent<ParticleSystem>();
        if (detailed && system != null)
        {
            // A particle system draws with Unity's default scaling mode, Local: its own scale only, not its parents'.
            foreach (var p in Visible(system)) text.Append(' ', depth * 2 + 4).Append(t.position + t.rotation * Vector3.Scale(t.localScale, p.position)).Append('\n');
        }
        foreach (Transform child in t)
        {
            Describe(child, depth + 1, detailed, text);
        }
    }

    static string State(Component c)
    {
        switch (c)
        {
            case Transform _:
                return null;
            case TMP_Text tmp:
                return Quote(tmp.text) + (tmp.enabled ? "" : " (hidden)") + " " + tmp.color;
            case Text label:
                return Quote(label.text) + " " + label.color;
            case Image image:
                return "image " + image.color + (image.sprite != null ? " " + image.sprite.name : "") + (image.enabled ? "" : " (hidden)");
            case Toggle toggle:
                return "toggle " + (toggle.isOn ? "on" : "off");
            case Slider slider:
                return string.Format("slider {0:G4} [{1:G4}..{2:G4}]", slider.value, slider.minValue, slider.maxValue);
            case Dropdown dropdown:
                return "dropdown " + dropdown.value + " of [" + string.Join(", ", dropdown.options.Select(o => o.text)) + "]";
            case Button _:
                return "button";
            case Canvas canvas:
                return canvas.enabled ? "canvas" : "canvas off";
            case ParticleSystem system:
                return "particles " + Visible(system).Count;
            case Renderer renderer:
                // the lines drawers' meshes carry vertex colours: quads of four vertices, those with alpha 0 not seen
                var filter = renderer.GetComponent<MeshFilter>();
                Mesh lines = filter != null ? filter.sharedMesh : null;
                int quads = lines != null && lines.colors32.Length > 0 ? lines.colors32.Take(lines.triangles.Length / 6 * 4).Where((c, i) => i % 4 == 0 && c.a > 0).Count() : -1;
                float emission = renderer.sharedMaterial != null ? renderer.sharedMaterial.GetFloat("_Emission") : 0f;
                return "renderer " + (renderer.enabled ? "on" : "off") + (renderer.sharedMaterial != null ? " " + renderer.sharedMaterial.color : "")
                    + (emission > 0f ? " emission " + emission.ToString("G3") : "") + (quads >= 0 ? " quads " + quads : "");
            case AudioSource audio:
                return audio.isPlaying ? (AudioListener.pause ? "audio paused" : "audio playing") + " volume " + (audio.volume * AudioListener.volume).ToString("G3") : null;
            case Camera _:
                return "camera";
            default:
                return c.GetType().Assembly == typeof(Engine).Assembly ? null : c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : "");
        }
    }

    // The particles shown: drawn, not hidden far away, with a size and a colour.
    static List<ParticleSystem.Particle> Visible(ParticleSystem system)
    {
        var renderer = system.GetComponent<ParticleSystemRenderer>();
        var particles = new ParticleSystem.Particle[system.particleCount];
        system.GetParticles(particles);
        if (renderer != null && !renderer.enabled) return new List<ParticleSystem.Particle>();
        return particles.Where(p => p.startSize > 0f && p.startColor.a > 0 && p.position.sqrMagnitude < 1e6f).ToList();
    }

    static string Quote(string s)
    {
        return "\"" + (s ?? "").Replace("\n", "\\n") + "\"";
    }
}
