/*
 * Draws the board background: one tile for each enabled cell, placed on the same grid as the cell
 * views and then merged into combined meshes. It also sets the play panel's width and height from
 * the grid size. A border builder gives each grid corner a 4-bit code from the four cells around
 * it, and picks a frame tile by that code.
 */
using UnityEngine;

public class FieldLayer : MonoBehaviour
{
	private LevelData level;

	[SerializeField] private GameObject fieldBG;
	[SerializeField] private GameObject fieldBorder;
	
	public FieldLayer ()
	{
	}
	
	public void Create (LevelData level)
	{
		this.level = level;
		CreateFieldBG ();
	}
	
	private void CreateFieldBG ()
	{
		int rowCount = level.cells.rowCount;
		int colCount = level.cells.colCount;
		CellData[][] matrix = level.cells.matrix;
		// The panel size is columns by rows in cell units, so an 8-column, 9-row board gives width
		// 8*CELL_WIDTH and height 9*CELL_HEIGHT.
		PlayPanel.instance.width = colCount * PlayPanel.CELL_WIDTH;
		PlayPanel.instance.height = rowCount * PlayPanel.CELL_HEIGHT;
		
		Transform backLayerTransform = transform.Find ("FieldBGLayer").transform;

		GameObject cell = null;
		CellData[] row;
		for (int i = 0; i < rowCount; i++) {
			// Here the matrix is indexed [row][col].
			row = matrix [i];
			for (int j = 0; j < colCount; j++) {
				if (row [j].enabled) {
					cell = Instantiate (fieldBG);
					cell.transform.parent = backLayerTransform;
					cell.transform.localPosition = new Vector3 (j * PlayPanel.CELL_WIDTH, -i * PlayPanel.CELL_HEIGHT);
					cell.transform.localScale = Vector3.one * PlayPanel.PlayPanelScale;
				}
			}
		}

		// Merging runs only after all tiles are placed, with the layer's negated local position
		// passed as the offset.
		backLayerTransform.GetComponent<GallaDex.MeshesOptimization> ().Combine (backLayerTransform.gameObject, -transform.localPosition);
	}
	
	private void CreateFieldBorder ()
	{
		int rowCount = level.cells.rowCount;
		int colCount = level.cells.colCount;
		// There is one more corner than cells in each direction, so a 3x4 board has 4x5 corners.
		int frameCountRow = rowCount + 1;
		int frameCountCol = colCount + 1;
		CellData[][] matrix = level.cells.matrix;

		Transform borderLayer = transform.Find ("FieldBorderLayer").transform;

		MovieClipController borderCC = fieldBorder.GetComponent<MovieClipController> ();
		MovieClip border = null;
		
		for (int i = 0; i < frameCountRow; i ++) {
			for (int j = 0; j < frameCountCol; j ++) {
				int frameCode = GetFrameCode (matrix, i, j, rowCount, colCount);
				
				// Code 0 means no enabled cell touches the corner and 15 means all four do;
				// neither gets a frame.
				if (frameCode == 0 || frameCode == 15) {
					continue;
				}
				
				border = borderCC.GetMovieClip ("com.garmerel.game.field.FrameTileSelector", 0, "Default");
				
				border.transform.parent = borderLayer;
				border.GotoAndStop (frameCode);
				// posx reduces to (j-1)*CELL_WIDTH and posy to -(i-1)*CELL_HEIGHT. For example,
				// corner (1,1) sits at the origin.
				float posx = (j - 0.5f) * PlayPanel.CELL_WIDTH - PlayPanel.CELL_WIDTH * 0.5f;
				float posy = -((i - 0.5f) * PlayPanel.CELL_HEIGHT - PlayPanel.CELL_HEIGHT * 0.5f);
				border.transform.localPosition = new Vector3 (posx, posy);
				border.transform.localScale = Vector3.one * PlayPanel.PlayPanelScale;
			}
		}
	}
	
	/// <summary>
	/// The bits are 1 for upper-left, 2 for upper-right, 4 for lower-left and 8 for lower-right.
	/// For corner (0,0) only the lower-right cell (0,0) exists, so the code is 8 when that cell is
	/// enabled and 0 otherwise.
	/// </summary>
	private int GetFrameCode (CellData[][] matrix, int frameRow, int frameCol, int rowCount, int colCount)
	{
		int code = 0;
		if (frameRow > 0) { //upper cell exists
			CellData[] matrixRow = matrix [frameRow - 1];
			if (GetCell (matrixRow, frameCol - 1, colCount)) {
				code += 1;
			}
			
			if (GetCell (matrixRow, frameCol, colCount)) {
				code += 2;
			}
		}
		
		if (frameRow < rowCount) { //lower cell exists
			CellData[] matrixRow = matrix [frameRow];
			if (GetCell (matrixRow, frameCol - 1, colCount)) {
				code += 4;
			}
			
			if (GetCell (matrixRow, frameCol, colCount)) {
				code += 8;
			}
		}
		
		return code;
	}
	
	/// <summary>
	/// Columns outside 0..colCount-1 count as disabled, which covers the left and right edges.
	/// </summary>
	private bool GetCell (CellData[] matrixRow, int col, int colCount)
	{
		if (col >= 0 && col < colCount) {
			return matrixRow [col].enabled;
		}
		return false;
	}
}
