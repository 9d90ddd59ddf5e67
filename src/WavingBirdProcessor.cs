/*
 * Small grid types: Cell holds a row and column and gives a row-major index, and
 * TurnCombinationShiftStruct groups two such cells with a jagged array.
 */
using UnityEngine;

public class Cell
{
    public Cell(int row = 0, int col = 0)
    {
        this.row = row;
        this.col = col;
    }
    /// <summary>
    /// For example, row 2 and col 3 in an 8-column grid give 3 + 8 * 2 = 19.
    /// </summary>
    public int GetIndex(int colCount)
    {
        return col + colCount * row;
    }
    public int row;
    public int col;
}

public class TurnCombinationShiftStruct
{
    public TurnCombinationShiftStruct(int mustHaveRow, int musthaveCol, int swappingCellRow, int swappingCellCol, int[][] targetNeedOne)
    {
        this.mustHave = new Cell(mustHaveRow, musthaveCol);
        this.swappingCell = new Cell(swappingCellRow, swappingCellCol);
        this.needOne = targetNeedOne;
    }
    public Cell mustHave;
    public Cell swappingCell;
    public int[][] needOne;
}
