/*
 * Builds a grid of reward icons from drop lists, placing two items per child grid starting at the
 * second UIGrid found under this object. The child grids are looked up on the first Initialize
 * call and kept. Icons are created only while the icon list is empty, so later calls only re-lay
 * out the first two grids. Money, life and buff drops use count-only prefabs, while boost drops
 * use the generic prefab with a sprite from the boost library. Money passed in separately is added
 * to the first money drop, or gets its own icon if there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoostGridController : MonoBehaviour
{
    [SerializeField] private GameObject _gridItemPrefab;
    [SerializeField] private GameObject _gridMoneyItemPrefab;
    [SerializeField] private GameObject _gridLifeItemPrefab;

    /// <summary>
    /// Child grids in the order GetComponentsInChildren returns them; index 0 receives no icons
    /// here, and items go to index 1 onward.
    /// </summary>
    private UIGrid[] _grid;

    /// <summary>
    /// Icons created so far; once this list is non-empty, both Initialize overloads skip creating
    /// icons.
    /// </summary>
    private readonly List<BoostIconController> _icons = new List<BoostIconController>();

    public void Initialize(List<BoostDropItem> boosts)
    {
        SetGrid();

        if (_icons.Count <= 0)
        {
            for (int i = 0; i < boosts.Count; i++)
            {
                // Two boosts per grid: i = 0 and 1 go to _grid[1], i = 2 and 3 to _grid[2], and i
                // = 4 to _grid[3]. This overload has no cap, so it needs as many child grids as
                // the boost count requires.
                UIGrid grid = _grid[i/2 + 1];

                BoostLibItem boostLibItem = BoostLibrary.instance.GetItem(boosts[i].libItem);
                
                _icons.Add(CreateIconWithSprite(grid.gameObject, boostLibItem.GetSpriteName(), boosts[i].count));
            }
        }

        // Only the first two grids are repositioned, even when icons were added to _grid[2] or
        // beyond.
        _grid[0].Reposition();
        _grid[1].Reposition();
    }

    public void Initialize(List<BaseDropItem> drops, int moneyCount = 0)
    {
        SetGrid();

        if (_icons.Count <= 0)
        {
            int i = 0;
            // A null list counts as zero drops, so only the extra money icon below can appear.
            int count = drops == null? 0 : drops.Count;
            for (; i < count; i++)
            {
                // Drops after the fourth are skipped, but continue still increments i, so i ends
                // equal to the full drop count.
                if (i >= 4)
                {
                    continue;
                }

                UIGrid grid = _grid[i/2 + 1];

                BaseDropItem dropItem = drops[i];
                
                if(dropItem is MoneyDropItem)
                {
                    MoneyDropItem dItem = dropItem as MoneyDropItem;
                    // moneyCount is added to the first money drop and then cleared, so it is shown
                    // only once; for example, a drop of 50 with moneyCount 20 shows "+70".
                    _icons.Add(CreateIconWithCount(grid.gameObject, _gridMoneyItemPrefab, dItem.count + moneyCount));
                    moneyCount = 0;
                }
                else if(dropItem is LifeDropItem)
                {
                    LifeDropItem dItem = dropItem as LifeDropItem;
                    _icons.Add(CreateIconWithCount(grid.gameObject, _gridLifeItemPrefab, dItem.count));
                }
                else if(dropItem is BoostDropItem)
                {
                    BoostDropItem dItem = dropItem as BoostDropItem;
                    BoostLibItem boostLibItem = BoostLibrary.instance.GetItem(dItem.libItem);

                    _icons.Add(CreateIconWithSprite(grid.gameObject, boostLibItem.GetSpriteName(), dItem.count));
                }
                else if(dropItem is BuffDropItem)
                {
                    BuffDropItem dItem = dropItem as BuffDropItem;
                    // Buff drops reuse the money prefab and show only their count.
                    _icons.Add(CreateIconWithCount(grid.gameObject, _gridMoneyItemPrefab, dItem.count));
                }
            }

            // Still nonzero only when no money drop absorbed it, including the case of a null or
            // empty drop list.
            if (moneyCount != 0)
            {
                // i equals the drop count here, so with 3 drops the extra money icon goes to grid
                // 2; with 4 or more, i is capped at 3 so the icon also goes to grid 2.
                _icons.Add(CreateIconWithCount(_grid[Mathf.Min(i, 3) / 2 + 1].gameObject, _gridMoneyItemPrefab, moneyCount));
            }
        }

        _grid[0].Reposition();
        _grid[1].Reposition();
    }

    private void SetGrid()
    {
        // Looked up on the first call only, so grids added under this object later are not picked
        // up.
        if (_grid == null)
        {
            _grid = GetComponentsInChildren<UIGrid>();
        }
    }

    private BoostIconController CreateIconWithCount(GameObject grid, GameObject gridItem, int count)
    {
        var go = NGUITools.AddChild(grid, gridItem);
        // The name uses the generic prefab's name plus the count, even when the money or life
        // prefab was instantiated.
        go.name = _gridItemPrefab.name + " " + count;

        var icon = go.GetComponent<BoostIconController>();
        // No sprite name is passed, so the sprite stays as set in the instantiated prefab.
        icon.Initialize(count);

        return icon;
    }

    private BoostIconController CreateIconWithSprite(GameObject grid, string spriteName, int count)
    {
        var go = NGUITools.AddChild(grid, _gridItemPrefab);
        go.name = _gridItemPrefab.name + " " + spriteName;

        var icon = go.GetComponent<BoostIconController>();
        icon.Initialize(count, spriteName);

        return icon;
    }
}
