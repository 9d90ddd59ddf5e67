/*
 * Shows the prize of the current video-ad milestone on a button as a sprite plus a "+count" label.
 * At Start it also moves the button's tween path down far enough to clear the integration grid.
 * SetPrize must be called to fill in the prize; Start only adjusts the tween.
 */
using UnityEngine;

public class VideoAdsButtonController : MonoBehaviour
{
    [SerializeField]
    private UISprite prizeImg;
    [SerializeField]
    private UILabel countLabel;
    [SerializeField]
    private UIGrid integrationGrid;

    private VideoAdsLibItem currentPrize;
    private static int PADDING = 40;

    private void Start()
    {
        if (integrationGrid == null)
        {
            return;
        }

        int integrationsChildsCount = integrationGrid.gameObject.transform.childCount;
        if (integrationsChildsCount > 0)
        {
            TweenPosition tween = this.gameObject.GetComponent<TweenPosition>();
            // The offset is PADDING plus one grid cell per child: with 2 children and a cellHeight
            // of 50, both tween ends move down by 140.
            float padding = PADDING + (integrationsChildsCount * integrationGrid.cellHeight);

            tween.from = new Vector3(tween.from.x, tween.from.y - padding, tween.from.z);
            tween.to = new Vector3(tween.to.x, tween.to.y - padding, tween.to.z);
        }

    }

    public void SetPrize()
    {
        currentPrize = VideoAdsManager.Instance.GetCurrentVideoAdsItem();
        this.SetImage();
    }

    private void SetImage()
    {
        this.countLabel.text = "+";

        string spriteName = string.Empty;

        // Only the first drop of the milestone is shown; a drop that is neither a boost nor money
        // leaves the label at "+".
        BaseDropItem dropItem = currentPrize.drops.items[0];

        if (dropItem is BoostDropItem)
        {
            BoostDropItem boostDropItem = dropItem as BoostDropItem;

            BoostLibItem boostDrop = BoostLibrary.instance.GetItem(boostDropItem.libItem);
            spriteName = boostDrop.GetSpriteName();
            this.countLabel.text += boostDropItem.count.ToString();
        }

        if (dropItem is MoneyDropItem)
        {
            MoneyDropItem moneyDropItem = dropItem as MoneyDropItem;

            spriteName = "bank_ico_03_03";
            this.countLabel.text += moneyDropItem.count.ToString();
        }

        this.prizeImg.spriteName = spriteName;
    }
}
