// Stand-in for 2D Toolkit's sprites: tk2dBaseSprite, tk2dSprite, tk2dSpriteDefinition, tk2dSpriteCollectionData and tk2dSpriteFromTexture.
// No art is loaded: a sprite keeps its collection and sprite name, colour, scale and sorting order; an unknown name gets a blank 1x1 definition.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name = "";
    public Vector3 boundsSize = Vector3.one;
    public Vector3 boundsCenter = Vector3.zero;

    public Bounds GetBounds() => new Bounds(boundsCenter, boundsSize);
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

    public int GetSpriteIdByName(string name)
    {
        int i = spriteDefinitions.FindIndex(d => d.name == name);
        if (i >= 0) return i;
        spriteDefinitions.Add(new tk2dSpriteDefinition { name = name ?? "" });
        return spriteDefinitions.Count - 1;
    }
}

public class tk2dSpriteCollectionSize
{
    public float pixelsPerMeter = 100f;
}

public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    [SerializeField] protected tk2dSpriteCollectionData collection;
    [SerializeField] protected int _spriteId;
    [SerializeField] protected Color _color = Color.white;
    [SerializeField] protected Vector3 _scale = Vector3.one;
    [SerializeField] protected int renderLayer;

    public tk2dSpriteCollectionData Collection { get => collection; set => collection = value; }
    public Color color { get => _color; set => _color = value; }
    public Vector3 scale { get => _scale; set => _scale = value; }
    public int SortingOrder { get => renderLayer; set => renderLayer = value; }
    public bool FlipX { get => _scale.x < 0f; set => _scale.x = Mathf.Abs(_scale.x) * (value ? -1f : 1f); }

    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            if (collection == null) collection = gameObject.AddComponent<tk2dSpriteCollectionData>();
            if (_spriteId < 0 || _spriteId >= collection.spriteDefinitions.Count) _spriteId = collection.GetSpriteIdByName("");
            return collection.spriteDefinitions[_spriteId];
        }
    }

    public void SetSprite(string spriteName) { SetSprite(collection, spriteName); }
    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId) { collection = newCollection; _spriteId = newSpriteId; }
    public void SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        if (newCollection == null) newCollection = collection != null ? collection : gameObject.AddComponent<tk2dSpriteCollectionData>();
        collection = newCollection;
        _spriteId = collection.GetSpriteIdByName(spriteName);
    }

    /// <summary>Bounds of the current sprite in local space, with the sprite scale applied.</summary>
    public Bounds GetBounds()
    {
        Bounds b = CurrentSprite.GetBounds();
        return new Bounds(Vector3.Scale(b.center, _scale), new Vector3(Mathf.Abs(b.size.x * _scale.x), Mathf.Abs(b.size.y * _scale.y), Mathf.Abs(b.size.z * _scale.z)));
    }

    /// <summary>One sprite unit per screen pixel: the scale returns to unit size, keeping flips.</summary>
    public void MakePixelPerfect()
    {
        // 2D Toolkit works the pixel-perfect scale out from the camera and the collection. This
        // stub only resets each axis to 1 or -1.
        _scale = new Vector3(Mathf.Sign(_scale.x), Mathf.Sign(_scale.y), Mathf.Sign(_scale.z));
    }

    // A sprite builds its own mesh on the filter beside it (blank here: no art), as the combined field background reads it.
    protected virtual void Awake()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter != null && filter.sharedMesh == null) filter.mesh = new Mesh();
    }

    public override string DescribeForDump() => "sprite " + (collection != null && _spriteId >= 0 && _spriteId < collection.spriteDefinitions.Count ? collection.spriteDefinitions[_spriteId].name : "(none)") + (_color.a < 1f ? $" alpha {_color.a:0.##}" : "");
}

public class tk2dSprite : tk2dBaseSprite
{
    public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, string spriteName)
    {
        tk2dSprite sprite = go.AddComponent<tk2dSprite>();
        sprite.SetSprite(spriteCollection, spriteName);
        return sprite;
    }
}

/// <summary>Builds a one-sprite collection from a texture and shows it on the tk2dSprite of the object.</summary>
[RequireComponent(typeof(tk2dSprite))]
public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture texture;
    public tk2dSpriteCollectionSize spriteCollectionSize = new tk2dSpriteCollectionSize();
    public tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter;

    public void Create(tk2dSpriteCollectionSize size, Texture tex, tk2dBaseSprite.Anchor anchor)
    {
        spriteCollectionSize = size;
        texture = tex;
        this.anchor = anchor;
        tk2dSprite sprite = GetComponent<tk2dSprite>() ?? gameObject.AddComponent<tk2dSprite>();
        tk2dSpriteCollectionData data = GetComponent<tk2dSpriteCollectionData>() ?? gameObject.AddComponent<tk2dSpriteCollectionData>();
        data.spriteDefinitions.Clear();
        float ppm = size.pixelsPerMeter > 0f ? size.pixelsPerMeter : 1f;
        Vector3 extent = tex != null ? new Vector3(tex.width / ppm, tex.height / ppm, 0f) : Vector3.zero;
        int a = (int)anchor;
        Vector3 center = new Vector3((0.5f - (a % 3) * 0.5f) * extent.x, (0.5f - (a / 3) * 0.5f) * extent.y, 0f);
        data.spriteDefinitions.Add(new tk2dSpriteDefinition { name = tex != null ? tex.name : "", boundsSize = extent, boundsCenter = center });
        sprite.SetSprite(data, 0);
    }
}
