// Stand-in for UnityEngine's rendering, collider and audio pieces the scripts use: Renderer, MeshRenderer,
// ParticleSystemRenderer, Material (a property bag), Mesh, MeshFilter, CombineInstance, ParticleSystem,
// Collider, MeshCollider, CharacterController (no physics), AudioSource, AudioListener, AudioClip.
// Nothing is drawn or heard: the state is kept so that the scripts and the player's text view can read it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        // For the player (Unity makes materials from a shader): the Standard shader's _Color is white.
        internal Material(string name)
        {
            this.name = name;
            color = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            renderQueue = source.renderQueue;
            mainTexture = source.mainTexture;
        }

        protected internal override Object Clone() => new Material(this);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public int renderQueue { get; set; } = 2000;
        public Texture mainTexture { get; set; }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetInt(string name, int value) => floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        List<Material> instances = new List<Material>(); // copies this renderer made (run time only)

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        [field: SerializeField] public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        [field: SerializeField] public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        [field: SerializeField] public bool receiveShadows { get; set; } = true;
        [field: SerializeField] public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;

        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => Put(0, value); }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        // Reading gives this renderer's own copy, made on first access (as Unity does).
        public Material material { get => m_Materials.Length > 0 ? Instance(0) : null; set => Put(0, value); }

        /// <summary>
        /// Read-only here; Unity also lets a script assign the whole array.
        /// </summary>
        public Material[] materials
        {
            get
            {
                Material[] result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++)
                    result[i] = Instance(i);
                return result;
            }
        }

        Material Instance(int i)
        {
            Material m = m_Materials[i];
            if (m == null || instances.Contains(m))
                return m;
            Material copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            Put(i, copy);
            return copy;
        }

        void Put(int i, Material m)
        {
            Material[] a = new Material[Math.Max(i + 1, m_Materials.Length)];
            m_Materials.CopyTo(a, 0);
            a[i] = m;
            m_Materials = a;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer { }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Color32[] cols = new Color32[0];
        Vector2[][] uvs = Enumerable.Repeat(new Vector2[0], 8).ToArray();
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh() { }

        Mesh(Mesh source)
        {
            name = source.name;
            verts = source.verts;
            norms = source.norms;
            cols = source.cols;
            uvs = (Vector2[][])source.uvs.Clone();
            subMeshes = new List<int[]>(source.subMeshes);
            bounds = source.bounds;
        }

        // Arrays are never changed in place, only replaced, so copies may share them.
        protected internal override Object Clone() => new Mesh(this);

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs[0].Clone(); set => uvs[0] = (Vector2[])value.Clone(); }
        public Bounds bounds { get; set; }

        // All submeshes' triangles; setting makes one submesh and recalculates the bounds.
        public int[] triangles
        {
            get => subMeshes.SelectMany(t => t).ToArray();
            set
            {
                subMeshes = new List<int[]> { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
        public Color32[] colors32 => (Color32[])cols.Clone();
        public int vertexCount => verts.Length;
        public void SetColors(List<Color32> inColors) => cols = inColors.ToArray();
        public void SetUVs(int channel, Vector2[] uvs, int start, int length) => this.uvs[channel] = uvs.Skip(start).Take(length).ToArray();

        /// <summary>
        /// Grows the submesh list up to the index given, whereas Unity rejects an index at or past
        /// subMeshCount with an error.
        /// </summary>
        public void SetTriangles(int[] triangles, int trianglesStart, int trianglesLength, int submesh)
        {
            while (subMeshes.Count <= submesh)
                subMeshes.Add(new int[0]);
            subMeshes[submesh] = triangles.Skip(trianglesStart).Take(trianglesLength).ToArray();
            RecalculateBounds();
        }

        public void Clear()
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            cols = new Color32[0];
            uvs = Enumerable.Repeat(new Vector2[0], 8).ToArray();
            subMeshes = new List<int[]> { new int[0] };
        }

        // A hint for the GPU upload; nothing to do here.
        public void MarkDynamic() { }

        // Merges into one submesh: each instance's vertices and normals go through its matrix,
        // its first submesh's triangles are offset by the vertices before it.
        public void CombineMeshes(CombineInstance[] combine)
        {
            Vector3[] v = Join(combine, m => m.verts, (p, t) => t.MultiplyPoint3x4(p), Vector3.zero);
            Vector3[] n = Join(combine, m => m.norms, (d, t) => t.MultiplyVector(d).normalized, Vector3.zero);
            Color32[] c = Join(combine, m => m.cols, (x, t) => x, new Color32(255, 255, 255, 255));
            Vector2[][] u = new Vector2[8][];
            for (int k = 0; k < 8; k++)
                u[k] = Join(combine, m => m.uvs[k], (x, t) => x, Vector2.zero);
            List<int> tris = new List<int>();
            int offset = 0;
            foreach (CombineInstance ci in combine)
            {
                // Only submesh 0 of each mesh is taken, as with Unity's default subMeshIndex of 0;
                // this CombineInstance has no field to choose another.
                tris.AddRange(ci.mesh.subMeshes[0].Select(i => i + offset));
                offset += ci.mesh.verts.Length;
            }
            verts = v;
            norms = n;
            cols = c;
            uvs = u;
            subMeshes = new List<int[]> { tris.ToArray() };
            RecalculateBounds();
        }

        // One channel of all the instances; empty if no instance has it, else padded for those without it.
        static T[] Join<T>(CombineInstance[] combine, Func<Mesh, T[]> channel, Func<T, Matrix4x4, T> map, T pad)
        {
            List<T> result = new List<T>();
            if (combine.All(ci => channel(ci.mesh).Length == 0))
                return result.ToArray();
            foreach (CombineInstance ci in combine)
            {
                T[] a = channel(ci.mesh);
                for (int i = 0; i < ci.mesh.verts.Length; i++)
                    result.Add(i < a.Length ? map(a[i], ci.transform) : pad);
            }
            return result.ToArray();
        }

        void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 p in verts)
            {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal Mesh Instance() => new Mesh(this) { name = name + " Instance" };
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        Mesh instance; // the copy this filter made or was given through `mesh` (run time only)

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        // Reading duplicates the shared mesh on first access (a new mesh if there is none), as Unity does.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                    m_Mesh = instance = new Mesh();
                else if (!ReferenceEquals(m_Mesh, instance))
                    m_Mesh = instance = m_Mesh.Instance();
                return m_Mesh;
            }
            set => m_Mesh = instance = value;
        }
    }

    public sealed class ParticleSystem : Component
    {
        Particle[] particles = new Particle[0];

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
        }

        // Keeps a copy of the first `size` particles as the live set.
        public void SetParticles(Particle[] particles, int size) => this.particles = particles.Take(size).ToArray();
        public void Clear() => particles = new Particle[0];

        // For the player's text view.
        public int particleCount => particles.Length;

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, this.particles.Length);
            Array.Copy(this.particles, particles, n);
            return n;
        }
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }
    }

    public class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public bool convex { get; set; }
    }

    public enum CollisionFlags { None = 0 }

    // No physics: a move is never blocked and the controller always stands on ground.
    public class CharacterController : Collider
    {
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            return CollisionFlags.None;
        }

        public bool isGrounded => true;
    }

    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; private set; }

        /// <summary>
        /// Keeps only the name and the length in seconds; channels and stream are ignored and the
        /// clip holds no sample data.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public sealed class AudioListener : Behaviour
    {
        static bool paused;
        static float pausedAt, pausedTotal;

        static AudioListener()
        {
            Engine.resetters.Add(() => { paused = false; pausedAt = pausedTotal = 0f; volume = 1f; });
        }

        public static float volume { get; set; } = 1f;

        // Pausing stops the audio clock of every source.
        public static bool pause
        {
            get => paused;
            set
            {
                if (value == paused)
                    return;
                if (value)
                    pausedAt = Time.unscaledTime;
                else
                    pausedTotal += Time.unscaledTime - pausedAt;
                paused = value;
            }
        }

        // Unpaused real time in seconds.
        internal static float clock => (paused ? pausedAt : Time.unscaledTime) - pausedTotal;
    }

    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;

        // Playing until the clip's length of unpaused real time has passed since Play.
        public bool isPlaying => playing && clip != null && isActiveAndEnabled && AudioListener.clock - startedAt < clip.length;

        public void Play()
        {
            playing = true;
            startedAt = AudioListener.clock;
        }

        public void Stop() => playing = false;
    }
}
