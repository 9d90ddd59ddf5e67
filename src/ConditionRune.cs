/*
 * Animates a collected rune from its board cell to the matching rune widget in the conditions
 * panel. It flies along a cubic Bezier curve, shrinking on the way, then destroys the rune object.
 * Start reads the static runeGem and runeCell, so they must be set before the object is created.
 * It also reads the widgets ConditionsPanelController registered for the current orientation, so
 * the panel must have loaded. FixedUpdate then advances the curve parameter each physics step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionRune : MonoBehaviour
{

    [SerializeField] GameObject rune;
    [SerializeField] UITexture icon;
    /// <summary>
    /// Static, so every rune created reads whatever value was last assigned here.
    /// </summary>
    public static int runeGem;
    public static Vector2 runeCell = new Vector2();
    public Vector3 P0;
    public Vector3 P1;
    public Vector3 P2;
    public Vector3 P3;
    public float deltaTime;
    float time;

    private void Awake()
    {
   
    }

    void Start()
    {
        // All landscape variants fold into LandscapeLeft, the same key the panel registers under.
        ScreenOrientation so;
        if(Screen.orientation == ScreenOrientation.Landscape
            || Screen.orientation == ScreenOrientation.LandscapeLeft
            || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            so = ScreenOrientation.LandscapeLeft;
        }
        else
        {
            so = ScreenOrientation.Portrait;
        }
        // The dictionary indexer throws KeyNotFoundException if no panel has loaded for this
        // orientation.
        List<BaseConditionItem> runePositions = ConditionsPanelController.panel[so];
        Vector3 runePosition = new Vector3();

        name = "rune_" + runeGem.ToString();
        // Searches start at index 1, skipping the first widget, which the panel always fills with
        // the score item. With no match the rune flies to the widget at index 1. With several
        // matches the last one wins.
        int indexSprite = 1;
        if (runeGem == (int)(GemLibrary.GEM_TYPES.rune_1))
        {
            icon.mainTexture = Resources.Load<Texture>("Gems/rune_1_50x50");
            for (int i = 1; i < runePositions.Count; i++)
            {
                if (runePositions[i].item.name == "rune_1")
                {
                    indexSprite = i;
                }
            }
        }
        else if (runeGem == (int)(GemLibrary.GEM_TYPES.rune_2))
        {
            icon.mainTexture = Resources.Load<Texture>("Gems/rune_2_50x50");
            for (int i = 1; i < runePositions.Count; i++)
            {
                if (runePositions[i].item.name == "rune_2")
                {
                    indexSprite = i;
                }
            }
        }
        else if (runeGem == (int)(GemLibrary.GEM_TYPES.rune_3))
        {
            icon.mainTexture = Resources.Load<Texture>("Gems/rune_3_50x50");
            for (int i = 1; i < runePositions.Count; i++)
            {
                if (runePositions[i].item.name == "rune_3")
                {
                    indexSprite = i;
                }
            }
        }
        else if (runeGem == (int)(GemLibrary.GEM_TYPES.rune_18))
        {
            icon.mainTexture = Resources.Load<Texture>("Gems/rune_18_50x50");
            for (int i = 1; i < runePositions.Count; i++)
            {
                if (runePositions[i].item.name == "rune_18")
                {
                    indexSprite = i;
                }
            }
        }
        else if (runeGem == (int)(GemLibrary.GEM_TYPES.rune_19))
        {
            icon.mainTexture = Resources.Load<Texture>("Gems/rune_19_50x50");
            for (int i = 1; i < runePositions.Count; i++)
            {
                if (runePositions[i].item.name == "rune_19")
                {
                    indexSprite = i;
                }
            }
        }
        // The target is the negated translation column of the widget's world-to-local matrix. This
        // equals the widget's world position only when its transform has no rotation and unit
        // scale.
        runePosition = new Vector3(-(runePositions[indexSprite].item.transform.worldToLocalMatrix).m03, 
            -(runePositions[indexSprite].item.transform.worldToLocalMatrix).m13);

        transform.localScale = new Vector3(0.6f, 0.6f, 1);
        // P0 is the start: the cell's position scaled by cell size plus a scaled panel offset. The
        // local position below repeats it.
        P0 = new Vector3(runeCell.x * PlayPanel.CELL_WIDTH + PlayPanel.playPanelPos.x * 1.15f, 
            -runeCell.y * PlayPanel.CELL_HEIGHT + PlayPanel.playPanelPos.y * 0.9f);
        // P1 sits at x = 60, 200 units below the start, which pulls the curve down before it
        // turns.
        P1 = new Vector3(60, - runeCell.y * PlayPanel.CELL_HEIGHT + PlayPanel.playPanelPos.y * 0.9f - 200);
        // Only LandscapeLeft itself is tested here, not the folded set above, so LandscapeRight
        // takes the portrait control point.
        if (Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            P2 = new Vector3(-100, 16);
        }
        else
        {
            P2 = P1 - new Vector3(0, 30);
        }
        // The end point is offset from the target by +30 in x and -10 in y.
        P3 = runePosition - new Vector3(-30, 10);
        transform.localPosition = new Vector3(runeCell.x * PlayPanel.CELL_WIDTH + PlayPanel.playPanelPos.x * 1.15f, 
            -runeCell.y * PlayPanel.CELL_HEIGHT + PlayPanel.playPanelPos.y * 0.9f);
    }

    void Set_Depth()
    {
        Destroy(rune);
    }


    private void FixedUpdate()
    {
        // Each fixed step adds deltaTime to t, clamped at 1, so the rune ends exactly at P3 and
        // is destroyed there; until then its scale shrinks by 0.005 per step.
        time = Mathf.Min(time + deltaTime, 1f);
        
            transform.localPosition = Evaluate(time);
            // Scale starts at 0.6 and reaches zero after 120 steps. With deltaTime 0.02, t reaches
            // 1 after 50 steps, leaving a scale of 0.35.
            transform.localScale -= new Vector3(0.005f, 0.005f);
            // Arrival is tested by distance, not by t. If P3 is out of reach, e.g. when deltaTime
            // is zero, it never triggers.
            if (Vector3.Distance(transform.localPosition, P3) < 1)
            {
                Set_Depth();
            }
    }

    /// <summary>
    /// Cubic Bezier curve: t = 0 gives P0 and t = 1 gives P3. At t = 0.5 the result is (P0 + 3·P1 +
    /// 3·P2 + P3) / 8.
    /// </summary>
    public Vector3 Evaluate(float t)
    {
        float u = 1 - t;
        return u * u * u * P0 + 3 * t * u * u * P1 + 3 * t * t * u * P2 + t * t * t * P3;
    }
 
}
