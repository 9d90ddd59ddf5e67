/*
 * Describes one hit on a board cell. The constructor sets the cell and whether a gem caused the
 * hit, and leaves every other field zero, false or null.
 */
using UnityEngine;

public struct CellHit {
	
	public CellData cell;
	public bool fromGem;
	public float gemBlowScoreCoef;
	public bool hitGemAsSimple;
	public ColorLibItem hitColor;
	public bool isMatchHit;

	public CellHit (CellData cell, bool fromGem)
	{
		this.cell = cell;
		this.fromGem = fromGem;
		gemBlowScoreCoef = 0;
		hitGemAsSimple = false;
		hitColor = null;
		isMatchHit = false;
	}
}
