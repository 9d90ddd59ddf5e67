/*
 * Sets an icon's sprite when a name is given and shows the count as "+N", leaving the label empty
 * for counts below one.
 */
using UnityEngine;

public class BoostIconController : MonoBehaviour
{
    [SerializeField] private UISprite _iconSprite;
    [SerializeField] private UILabel _label;

    public void Initialize(int count, string spriteName = null)
    {
        if (spriteName != null)
        {
            _iconSprite.spriteName = spriteName;
        }
        
        _label.text = string.Empty;
        
        if (count >= 1)
        {
            _label.text = "+" + count;
        }
    }
}
