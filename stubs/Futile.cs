// Stand-in for Futile, the game's sprite and atlas layer: nodes in containers with a real child order, and the atlases loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class FutileException : Exception { public FutileException(string message) : base(message) { } }

public static class Futile { public static FAtlasManager atlasManager = new(); }

public class FAtlasElement
{
    public string name;
    public FAtlas atlas;
    public Vector2 uvBottomLeft, uvTopRight;
}

public class FAtlas
{
    public string name;
    public Texture texture;
    public List<FAtlasElement> elements = new();
    public FAtlas(string name, Texture texture) { this.name = name; this.texture = texture; }
    public void AddElement(string elementName, Vector2 uvBottomLeft, Vector2 uvTopRight) => elements.Add(new FAtlasElement { name = elementName, atlas = this, uvBottomLeft = uvBottomLeft, uvTopRight = uvTopRight });
}

public class FAtlasManager
{
    /// <summary>The game's own elements: the names its PlayerGraphics draws with.</summary>
    static readonly string[] gameElements = new[] { "Futile_White", "BodyA", "HipsA", "HeadA0", "LegsA0", "FaceA0", "OnTopOfTerrainHand", "OnTopOfTerrainHand2" }
        .Concat(Enumerable.Range(0, 13).Select(i => "PlayerArm" + i)).ToArray();
    public readonly List<FAtlas> atlases = new();

    public FAtlasManager()
    {
        var game = new FAtlas("game", new Texture2D(1, 1));
        foreach (var n in gameElements) game.AddElement(n, Vector2.zero, new Vector2(1f, 1f));
        atlases.Add(game);
    }

    public FAtlasElement GetElementWithName(string elementName) =>
        atlases.SelectMany(a => a.elements).LastOrDefault(e => e.name == elementName) ?? throw new FutileException("Couldn't find element named '" + elementName + "'");

    /// <summary>Loads a PNG and the TexturePacker JSON (.txt) beside it from the mods' folders.</summary>
    public FAtlas LoadAtlas(string atlasPath)
    {
        var tex = new Texture2D(1, 1);
        tex.LoadImage(File.ReadAllBytes(AssetManager.ResolveFilePath(atlasPath + ".png")));
        var atlas = new FAtlas(atlasPath, tex);
        using var doc = JsonDocument.Parse(File.ReadAllText(AssetManager.ResolveFilePath(atlasPath + ".txt")));
        var size = doc.RootElement.GetProperty("meta").GetProperty("size");
        float w = size.GetProperty("w").GetSingle(), h = size.GetProperty("h").GetSingle();
        foreach (var frame in doc.RootElement.GetProperty("frames").EnumerateObject())
        {
            var f = frame.Value.GetProperty("frame");
            float x = f.GetProperty("x").GetSingle(), y = f.GetProperty("y").GetSingle();
            float fw = f.GetProperty("w").GetSingle(), fh = f.GetProperty("h").GetSingle();
            string name = frame.Name.EndsWith(".png") ? frame.Name.Substring(0, frame.Name.Length - 4) : frame.Name;
            atlas.AddElement(name, new Vector2(x / w, 1f - (y + fh) / h), new Vector2((x + fw) / w, 1f - y / h));
        }
        atlases.Add(atlas);
        return atlas;
    }

    /// <summary>
    /// The textureFromAsset argument is ignored here; in Futile it decides whether unloading the
    /// atlas releases the texture as a loaded asset or destroys it.
    /// </summary>
    public FAtlas LoadAtlasFromTexture(string name, Texture texture, bool textureFromAsset)
    {
        var atlas = new FAtlas(name, texture);
        atlas.AddElement(name, Vector2.zero, new Vector2(1f, 1f));
        atlases.Add(atlas);
        return atlas;
    }
}

public class FNode
{
    public float x, y, rotation, scaleX = 1f, scaleY = 1f;
    public bool isVisible = true;
    public FContainer container;
    public void RemoveFromContainer() => container?.RemoveChild(this);
    /// <summary>Only within the node's own container, as Futile moves nodes.</summary>
    public void MoveBehindOtherNode(FNode other) { if (container is FContainer c && other.container == c) c.AddChildAtIndex(this, () => c.GetChildIndex(other)); }
    public void MoveInFrontOfOtherNode(FNode other) { if (container is FContainer c && other.container == c) c.AddChildAtIndex(this, () => c.GetChildIndex(other) + 1); }
}

public class FContainer : FNode
{
    readonly List<FNode> _childNodes = new();
    public int GetChildIndex(FNode node) => _childNodes.IndexOf(node);
    public void AddChild(FNode node) => AddChildAtIndex(node, () => _childNodes.Count);
    public void RemoveChild(FNode node) { if (_childNodes.Remove(node)) node.container = null; }
    /// <summary>Takes the node out of its old place first, then reads the index.</summary>
    internal void AddChildAtIndex(FNode node, Func<int> index) { node.RemoveFromContainer(); _childNodes.Insert(index(), node); node.container = this; }
}

public class FFacetElementNode : FNode
{
    public FAtlasElement element;
    public Color color = Color.white;
}

public class FSprite : FFacetElementNode
{
    public float anchorX = 0.5f, anchorY = 0.5f;
    public FSprite(string elementName) { element = Futile.atlasManager.GetElementWithName(elementName); }
}

public class TriangleMesh : FSprite
{
    public struct Triangle { public int a, b, c; public Triangle(int a, int b, int c) { this.a = a; this.b = b; this.c = c; } }
    public Triangle[] triangles;
    public Vector2[] vertices, UVvertices;
    public bool customColor;
    public TriangleMesh(string elementName, Triangle[] triangles, bool customColor) : base(elementName)
    {
        this.triangles = triangles; this.customColor = customColor;
        int count = triangles.Max(t => Math.Max(t.a, Math.Max(t.b, t.c))) + 1;
        vertices = new Vector2[count]; UVvertices = new Vector2[count];
    }
}
