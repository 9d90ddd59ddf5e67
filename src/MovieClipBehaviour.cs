using UnityEngine;

/// <summary>
/// Colour of a whole clip: setting it tints every sprite under the object.
/// </summary>
public class MovieClipBehaviour : MonoBehaviour
{
    private Color color = Color.white;

    public Color colorTransform
    {
        get { return color; }
        set
        {
            color = value;
            foreach (tk2dSprite sprite in GetComponentsInChildren<tk2dSprite>())
            {
                sprite.color = value;
            }
        }
    }
}
