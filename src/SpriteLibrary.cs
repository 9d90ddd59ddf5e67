/*
 * Caches sprites in static dictionaries keyed by sprite name, loading them from Resources one by
 * one or a whole atlas at a time. TryGetSprite only looks up sprites that were added earlier.
 * ClearAll empties both the sprite cache and the list of loaded atlases, so atlases can be loaded
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteLibrary
{
    private static Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
    private static List<string> _addedAtlases = new List<string>();

    public static void AddAtlas(string atlasPath)
    {
        if (_addedAtlases.Contains(atlasPath)) return;
        // The path is recorded before loading, so a path that yields no sprites is not tried
        // again.
        _addedAtlases.Add(atlasPath);

        var atlas = Resources.LoadAll<Sprite>(atlasPath);
        if (atlas == null) return;

        foreach (var spr in atlas)
        {
            AddSprite(spr);
        }
    }

    public static void AddSprite(string spritePath)
    {
        var spr = Resources.Load<Sprite>(spritePath);
        AddSprite(spr);
    }

    public static void AddSprite(Sprite sprite)
    {
        if (sprite == null) return;
        // The first sprite added under a name wins; later sprites with the same name are ignored.
        if (_sprites.ContainsKey(sprite.name)) return;
        _sprites.Add(sprite.name, sprite);
    }

    public static Sprite TryGetSprite(string spriteName)
    {
        Sprite result = null;
        // Returns null when no sprite with this name has been added.
        _sprites.TryGetValue(spriteName, out result);
        return result;
    }

    public static void ClearAll()
    {
        _sprites.Clear();
        _addedAtlases.Clear();
    }

}
