/*
 * Shows the level number heading. In landscape it writes the localized title and number into two
 * labels. In portrait it builds a two-colour multilabel and then centres it.
 */
using UnityEngine;

public class LevelPanel : MonoBehaviour 
{

    [SerializeField]
    Multilabel levelLabel;
    [SerializeField]
    bool isLandscape;

    [SerializeField]
    GameObject levelTitleItem;
    [SerializeField]
    GameObject levelNumberItem;

	void Start () 
    {
        if (isLandscape)
        {
            levelTitleItem.GetComponent<UILabel>().text = LocaleManager.instance.GetItem("level-scene-level");
            levelNumberItem.GetComponent<UILabel>().text = LevelScene.levelData.levelLib.dotID.ToString();
        }
        else
        {
            RenderLabel();
            AlignLabel();
        }
    }

    /// <summary>
    /// Two parts, both size 35 with black outline: white localized title with a trailing space,
    /// then the level number in green.
    /// </summary>
    void RenderLabel()
    {
        var item = new MultilabelItem();
        item.size = 35;
        item.color = new Color(1, 1, 1);
        item.outline = true;
        item.outlineColor = new Color(0, 0, 0);
        item.text = LocaleManager.instance.GetItem("level-scene-level") + " ";
        levelLabel.items.Add(item);
        var item2 = new MultilabelItem();
        item2.size = 35;
        item2.color = new Color(0, 1, 0);
        item2.outline = true;
        item2.outlineColor = new Color(0, 0, 0);
        item2.text = LevelScene.levelData.levelLib.dotID.ToString();
        levelLabel.items.Add(item2);
        levelLabel.Render();
    }

    /// <summary>
    /// Centres by moving the label left by half the width of this transform's widget bounds. It
    /// runs after RenderLabel so the rendered text counts toward that width.
    /// </summary>
    void AlignLabel()
    {
        float width = NGUIMath.CalculateRelativeWidgetBounds(transform).size.x;

        Vector3 stringPos = transform.localPosition;
        stringPos.x = -width / 2;
        levelLabel.transform.localPosition = stringPos;
    }
}
