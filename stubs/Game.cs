// Stand-in for the game: the classes of it that the mod hooks and calls. A hooked method runs its
// hook chain (Hooks.cs), which ends in the small body written here. Rooms are read from plain text
// files (Room.FromFile); nothing is drawn.
using RWCustom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using static System.Math;

namespace RWCustom
{
    public struct IntVector2(int x, int y)
    {
        public int x = x, y = y;
    }
}

public class RainWorld
{
    public Dictionary<string, FShader> Shaders = [];

    public void OnModsInit() => On.RainWorld.ChainOnModsInit(self => { })(this);
}

public class RainWorldGame
{
    public RainWorld rainWorld;
}

public static class AssetManager
{
    // The folder of the mod that the host loaded.
    public static string ModFolder = "";

    /// <summary>
    /// This joins the path onto the single mod folder whether or not the file exists there. The
    /// game instead searches the active mods' folders and falls back to its own files.
    /// </summary>
    public static string ResolveFilePath(string path) => Path.Combine(ModFolder, path);
}

public class AbstractRoom(string name)
{
    public string name = name;
    public bool gate, shelter;
}

public class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletion;

    public void Destroy() => slatedForDeletion = true;
    public virtual void Update(bool eu) { }
}

public class PlacedObject
{
    public enum Type { Rainbow }

    public Type type;
    public object data;
    public Vector2 pos;

    public PlacedObject(Type type, object data)
    {
        this.type = type;
        this.data = data ?? (type == Type.Rainbow ? new Rainbow.RainbowData() : null);
    }
}

public class RoomSettings
{
    public List<PlacedObject> placedObjects = [];
}

public class RoomCamera(RainWorldGame game)
{
    public class SpriteLeaser
    {
        public FSprite[] sprites;
    }

    public RainWorldGame game = game;
    public FContainer container = new();
}

public class Rainbow : UpdatableAndDeletable
{
    public class RainbowData
    {
        public Vector2 handlePos;
        public float[] fades = new float[5];
    }

    public Vector2 pos;
    public bool alwaysShow;

    public Rainbow(Room room, PlacedObject placedObject)
    {
        this.room = room;
        pos = placedObject.pos;
    }

    public override void Update(bool eu) => On.Rainbow.ChainUpdate((self, e) => { })(this, eu);

    // The game's own drawing: one plain sprite.
    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => On.Rainbow.ChainInitiateSprites((self, s, c) =>
    {
        s.sprites = [new FSprite("Futile_White")];
        self.AddToContainer(s, c, null);
    })(this, sLeaser, rCam);

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContainer)
    {
        foreach (FSprite sprite in sLeaser.sprites)
        {
            (newContainer ?? rCam.container).AddChild(sprite);
        }
    }
}

public class Room
{
    public class Tile
    {
        public enum TerrainType { Air, Solid }

        public TerrainType Terrain;
    }

    public RainWorldGame game;
    public AbstractRoom abstractRoom;
    public Tile[,] Tiles;
    public int defaultWaterLevel;
    public Vector2[] cameraPositions;
    public RoomSettings roomSettings = new();
    public List<UpdatableAndDeletable> updateList = [];

    public int TileWidth => Tiles.GetLength(0);
    public int TileHeight => Tiles.GetLength(1);

    // Coordinates outside the room are clamped to its edge.
    public Tile GetTile(int x, int y) => Tiles[Min(Max(x, 0), TileWidth - 1), Min(Max(y, 0), TileHeight - 1)];
    public Vector2 MiddleOfTile(IntVector2 pos) => new(pos.x * 20f + 10f, pos.y * 20f + 10f);

    public void AddObject(UpdatableAndDeletable obj)
    {
        obj.room = this;
        updateList.Add(obj);
    }

    public void Loaded() => On.Room.ChainLoaded(self =>
    {
        foreach (PlacedObject placedObject in self.roomSettings.placedObjects.Where(p => p.type == PlacedObject.Type.Rainbow))
        {
            self.AddObject(new Rainbow(self, placedObject));
        }
    })(this);

    // Reads a room file in the format that the README gives.
    public static Room FromFile(RainWorldGame game, string path)
    {
        string[] lines = [.. File.ReadAllLines(path).Where(l => l.Trim() != "")];
        string[] head = lines[0].Split(' ');
        Room room = new()
        {
            game = game,
            abstractRoom = new(Path.GetFileNameWithoutExtension(path)) { gate = head.Contains("gate"), shelter = head.Contains("shelter") },
            cameraPositions = new Vector2[int.Parse(head[0])],
            defaultWaterLevel = int.Parse(head[1]),
            Tiles = new Tile[lines[1].Length, lines.Length - 1],
        };
        for (int x = 0; x < room.TileWidth; x++)
        {
            for (int y = 0; y < room.TileHeight; y++)
            {
                char tile = lines[lines.Length - 1 - y][x];
                room.Tiles[x, y] = new() { Terrain = tile == '#' ? Tile.TerrainType.Solid : Tile.TerrainType.Air };
                if (tile == 'R')
                    room.roomSettings.placedObjects.Add(new(PlacedObject.Type.Rainbow, null) { pos = room.MiddleOfTile(new(x, y)) });
            }
        }
        return room;
    }
}
