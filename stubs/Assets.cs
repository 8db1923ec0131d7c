// Stand-in for UnityEngine's asset types (AssetBundle, AssetBundleCreateRequest, TextAsset, Sprite,
// Texture, Texture2D, ImageConversion, TextureFormat, FilterMode) and the AssetBundle Manager
// sample's AssetBundles.Utility. A bundle is a folder: each image file (.png/.jpg/.jpeg) is a
// Sprite, every other file a TextAsset, named by the file name without extension. Images are
// really decoded (StbImageSharp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum FilterMode
    {
        Bilinear = 1,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// The format and mip chain are ignored and no pixel storage is made, unlike Unity, whose
        /// Texture2D allocates a texture of that format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        // Decodes PNG/JPEG bytes (trailing bytes past the image are ignored) and takes the image's size.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length == 0)
                return false;
            try
            {
                // Only the width and height are kept and the decoded pixels are dropped, while
                // Unity's LoadImage loads the pixels into the texture.
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                tex.width = image.Width;
                tex.height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot is dropped here, while a Unity Sprite keeps it in its pivot property.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] content;

        internal TextAsset(byte[] bytes)
        {
            content = bytes;
        }

        public byte[] bytes => content;

        public string text => Encoding.UTF8.GetString(content);
    }

    public class AssetBundle : Object
    {
        private readonly string folder;
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal AssetBundle(string folder)
        {
            this.folder = folder;
            name = Path.GetFileName(folder);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(path);
        }

        public Object LoadAsset(string name)
        {
            foreach (string file in Files())
            {
                if (Path.GetFileNameWithoutExtension(file) == name)
                    return Load(file);
            }
            return null;
        }

        public Object LoadAsset(string name, Type type)
        {
            Object asset = LoadAsset(name);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            var assets = new List<T>();
            foreach (string file in Files())
            {
                if (typeof(T).IsAssignableFrom(IsImage(file) ? typeof(Sprite) : typeof(TextAsset)) && Load(file) is T asset)
                    assets.Add(asset);
            }
            return assets.ToArray();
        }

        // The bundle is gone afterwards; true also destroys the assets loaded from it.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in loaded.Values)
                    DestroyImmediate(asset);
            }
            loaded.Clear();
            DestroyImmediate(this);
        }

        private string[] Files()
        {
            string[] files = Directory.GetFiles(folder);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        private static bool IsImage(string file)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            return extension == ".png" || extension == ".jpg" || extension == ".jpeg";
        }

        // The same file gives the same asset until the bundle is unloaded.
        private Object Load(string file)
        {
            if (loaded.TryGetValue(file, out Object asset))
                return asset;
            byte[] bytes = File.ReadAllBytes(file);
            if (IsImage(file))
            {
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(bytes))
                    return null;
                texture.name = Path.GetFileNameWithoutExtension(file);
                asset = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                asset = new TextAsset(bytes);
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            loaded[file] = asset;
            return asset;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        private readonly string path;
        private readonly int requestFrame;
        private bool opened;
        private AssetBundle bundle;

        internal AssetBundleCreateRequest(string path)
        {
            this.path = path;
            requestFrame = Time.frameCount;
        }

        /// <summary>
        /// Done from the next frame with nothing read yet; the folder is checked only on the first
        /// assetBundle read, while Unity loads the bundle in the background before isDone turns
        /// true.
        /// </summary>
        public override bool isDone => Time.frameCount != requestFrame;

        public override float progress => isDone ? 1f : 0f;

        // null when the folder does not exist.
        public AssetBundle assetBundle
        {
            get
            {
                if (!opened)
                {
                    opened = true;
                    if (Directory.Exists(path))
                        bundle = new AssetBundle(path);
                }
                return bundle;
            }
        }
    }
}

namespace AssetBundles
{
    using UnityEngine;

    public static class Utility
    {
        // The platform's folder name under StreamingAssets/AssetBundles/.
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return "Linux";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                case RuntimePlatform.Android:
                    return "Android";
                default:
                    return null;
            }
        }
    }
}
