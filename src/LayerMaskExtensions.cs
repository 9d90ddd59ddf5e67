using UnityEngine;

public static class LayerMaskExtensions
{
    /// <summary>
    /// A mask holding the named layers; unknown names are skipped.
    /// </summary>
    public static LayerMask Create(params string[] layerNames)
    {
        int mask = 0;
        foreach (string name in layerNames)
        {
            int layer = LayerMask.NameToLayer(name);
            if (layer >= 0)
                mask |= 1 << layer;
        }
        return mask;
    }
}
