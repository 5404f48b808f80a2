// Stand-in for Unity (UnityEngine): the vectors, colours, textures and helpers the mod and the game stand-in call.
using System;
using System.Linq;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new(0f, 0f);
    public float magnitude => (float)Math.Sqrt(x * x + y * y);
    public Vector2 normalized { get { var m = magnitude; return m > 1E-05f ? this / m : zero; } }
    public void Normalize() => this = normalized;
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => new(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
    public override string ToString() => $"({x:0.##}, {y:0.##})";
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new(1f, 1f, 1f);
    public static Color black => new(0f, 0f, 0f);
    public static Color green => new(0f, 1f, 0f);
    public static implicit operator Color32(Color c) => new(To255(c.r), To255(c.g), To255(c.b), To255(c.a));
    static byte To255(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);
    public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
}

public struct Color32
{
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
}

public static class Mathf
{
    public const float PI = (float)Math.PI;
    public static float Abs(float f) => Math.Abs(f);
    public static float Sin(float f) => (float)Math.Sin(f);
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
    public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
}

public static class Random
{
    static readonly System.Random rng = new();
    public static float value => (float)rng.NextDouble();
}

public static class Time { public static float time; }

public static class StackTraceUtility { public static string ExtractStackTrace() => Environment.StackTrace; }

public class Object { }
public class MonoBehaviour : Object { }

public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

public class Texture : Object { public int width, height; }

public class Texture2D : Texture
{
    internal Color32[] pixels;
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
    /// <summary>
    /// The format and mip-chain arguments are ignored here and pixels are always kept as Color32,
    /// while Unity creates the texture in the format asked for.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
    public Color32[] GetPixels32() => (Color32[])pixels.Clone();
    public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
    /// <summary>
    /// Does nothing in this stub; in Unity, Apply uploads the changed pixels to the GPU.
    /// </summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}

public static class ImageConversion
{
    /// <summary>Decodes a PNG into the texture, rows bottom-up as Unity keeps them.</summary>
    public static bool LoadImage(this Texture2D tex, byte[] data)
    {
        var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        tex.width = img.Width; tex.height = img.Height; tex.pixels = new Color32[img.Width * img.Height];
        for (int y = 0; y < img.Height; y++)
            for (int x = 0; x < img.Width; x++)
            {
                int i = ((img.Height - 1 - y) * img.Width + x) * 4;
                tex.pixels[y * img.Width + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
            }
        // Always true in this stub, while Unity returns false for data it cannot decode.
        return true;
    }
}

public static class Graphics
{
    public static void CopyTexture(Texture src, Texture dst) => ((Texture2D)dst).pixels = ((Texture2D)src).pixels.ToArray();
}
