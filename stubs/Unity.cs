// Stand-in for the parts of the Unity engine (UnityEngine) that the mod calls. Nothing is drawn;
// Texture2D decodes images through the StbImageSharp package.
using StbImageSharp;
using System;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Nothing native to release here.
        public static void Destroy(Object obj) { }
    }

    public class MonoBehaviour : Object { }

    public class Shader : Object { }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public override readonly int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
        public override readonly string ToString() => $"({x:0.#}, {y:0.#})";
    }

    public struct Color(float r, float g, float b, float a = 1f)
    {
        public float r = r, g = g, b = b, a = a;

        public static Color white => new(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        private static readonly System.Random rng = new();

        // The int overload excludes max, the float one includes it.
        public static int Range(int min, int max) => rng.Next(min, max);
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    }

    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path) => System.IO.File.Exists(path) ? new AssetBundle { name = path } : null;
        public T LoadAsset<T>(string name) where T : Object, new() => new T { name = name };
    }

    public class Texture2D(int width, int height) : Object
    {
        public int width = width, height = height;

        public bool LoadImage(byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                (width, height) = (image.Width, image.Height);
                return true;
            }
            catch (Exception)
            {
                // Bytes that are no image.
                return false;
            }
        }
    }
}
