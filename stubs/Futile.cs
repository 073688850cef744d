// Stand-in for the Futile sprite library that the game draws with: it keeps the loaded atlases and
// the nodes' state; nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Futile
{
    public static FAtlasManager atlasManager = new();
}

public class FAtlasManager
{
    // Starts with the game's own elements that its sprites and menu buttons use.
    private readonly Dictionary<string, Texture2D> elements = new() { ["Futile_White"] = new(16, 16), ["Menu_Symbol_Repeats"] = new(16, 16) };

    public void LoadAtlasFromTexture(string name, Texture2D texture, bool textureFromAsset) => elements[name] = texture;
    public void UnloadAtlas(string name) => elements.Remove(name);
    public bool DoesContainElementWithName(string name) => elements.ContainsKey(name);
}

public class FNode
{
    public float x, y, alpha = 1f;
    public Color color = Color.white;
}

public class FContainer : FNode
{
    public List<FNode> children = [];

    public void AddChild(FNode node) => children.Add(node);
}

public class FSprite : FNode
{
    public string element;
    public FShader shader;

    public FSprite(string elementName)
    {
        // The element is looked up when the sprite is made, so an unknown name fails here.
        if (!Futile.atlasManager.DoesContainElementWithName(elementName))
            throw new ArgumentException("No element named " + elementName);
        element = elementName;
    }
}

public class CustomFSprite(string elementName) : FSprite(elementName) { }

public class FShader(string name, Shader shader)
{
    public string name = name;
    public Shader shader = shader;

    public static FShader CreateShader(string name, Shader shader) => new(name, shader);
}

public class FLabel(string text) : FNode
{
    public string text = text;
    public FLabelAlignment alignment;
}

public enum FLabelAlignment { Center, Left }
