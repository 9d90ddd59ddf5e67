/*
 * Fills one boost reward cell with the boost's sprite and its count as plain text.
 */
using UnityEngine;

public class IntegrationBoostItemController : MonoBehaviour {

    [SerializeField]
    private UISprite _icon;
    [SerializeField]
    private UILabel _boostCount;

    public void Load(BoostLibItem libItem, int boostCount) {
        _icon.spriteName = libItem.GetSpriteName();
        _boostCount.text = boostCount.ToString();
    }
}
