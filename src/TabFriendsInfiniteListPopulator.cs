using UnityEngine;

public class TabFriendsInfiniteListPopulator : InfiniteListPopulatorNew
{
    [SerializeField]
    private float cellWidth;

    private int columnCount;

    public void SetColumnCount(int count)
    {
        columnCount = count;
    }

    protected override Vector3 CalculateItemPosition(Transform item, int itemPoolNumber)
    {
        var xPos = CalculateColumnNumber(itemPoolNumber) * cellWidth + cellWidth / 2;
        var yPos = CalculateLineNumber(itemPoolNumber) * cellHeight - cellHeight / 2;
        return new Vector3(xPos, yPos, item.localPosition.z);
    }

    protected override Vector3 CalculatePoolBoundPosition()
    {
        // Integer division counts only full lines: a pool of 10 with 3 columns gives 3 lines, so
        // the bound is 3 * cellHeight.
        return columnCount == 0 ? Vector3.zero : new Vector3(0, poolSize / columnCount * cellHeight, 0);
    }

    private int CalculateColumnNumber(int itemPoolNumber)
    {
        return columnCount == 0 ? 0 : itemPoolNumber % columnCount;
    }

    private int CalculateLineNumber(int itemPoolNumber)
    {
        return columnCount == 0 ? 0 : itemPoolNumber/columnCount;
    }
}
