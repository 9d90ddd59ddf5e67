/*
 * Snitch generator for one cell, added as a component to the play panel. It works in two steps
 * across calls to TryGenerate. A passing manager roll marks the cell with a grey snitch and counts
 * the spawn right away. A later call turns the nearest suitable cell at or above the source into a
 * snitch and clears the marker. If no target is found, the marker stays for later turns.
 */
using System.Linq;
using UnityEngine;

public class SnitchMechanics : MonoBehaviour
{
	public bool willGenerateNextTurn;

	public CellData cell;

	/// <summary>
	/// The component is added to the shared play panel object and registered in its list, so every
	/// generator made here lives on that one GameObject.
	/// </summary>
	public static void Create(CellData cell)
    {
		SnitchMechanics script = PlayPanel.instance.gameObject.AddComponent<SnitchMechanics>();
		script.Load(cell);
        PlayPanel.instance.snitchMechanicsList.Add(script);
    }

	public void Load(CellData cell)
    {
        this.cell = cell;
    }

    public void TryGenerate()
    {
        // Dirt or quicksand on the source cell skips the whole turn, and any pending grey snitch
        // waits for a later call.
        if (cell.HasDirt || cell.hasQuicksand)
        {
            return;
        }

        if (willGenerateNextTurn)
        {
            CellData targetCell = GetTargetCell();
            if (targetCell != null)
            {
                targetCell.snitchMechanics = this;
                PlayPanel.instance.GenerateSnitch(targetCell);
                willGenerateNextTurn = false;
                cell.hasGreySnitch = false;
                PlayPanel.instance.cellsLayer.cellViews[cell].SetGreySnitchVisible(false);
            }
        }
        else if (LevelScene.levelData.snitchManager.WillGenerate())
        {
            willGenerateNextTurn = true;
            LevelScene.levelData.snitchManager.OnGenerated();

            cell.hasGreySnitch = true;

            PlayPanel.instance.cellsLayer.cellViews[cell].SetGreySnitchVisible(true);
        }
    }

    CellData GetTargetCell()
    {
        // Walks up through topCell links, starting with the source cell itself, and returns the
        // first cell that qualifies; returns null when the column runs out.
        for(CellData cell = this.cell; cell != null; cell = cell.topCell)
        {
            if(CheckCellCanBeGeneratedInto(cell))
            {
                return cell;
            }
        }
        return null;
    }

    bool CheckCellCanBeGeneratedInto(CellData cell)
    {
        // A cell qualifies only when it holds a gem with no fetter, ivy, quicksand, block, bubble
        // or other mechanic on it. The gem must also not be a snitch, coin, bomb or other special
        // item.
        return
            cell.gem != null && 
			!cell.hasFetter &&
			!cell.ivyMechanics && 
			!cell.hasQuicksand &&
			!cell.hasSandGenerator &&
            cell.block == null && 
            !cell.hasTornado && 
            cell.chest == null && 
            !cell.isMechanicsBody &&
            cell.enabled &&
			!cell.hasBubble &&
			!cell.hasWhirl &&
            (cell.gem == null ||
            (!GemLibrary.instance.IsSnitchItem(cell.gem.libItem) &&
			!GemLibrary.instance.guidableGemList.Contains(cell.gem.libItem.id) &&
            !GemLibrary.instance.IsCoinItem(cell.gem.libItem) && 
            !GemLibrary.instance.IsClewItem(cell.gem.libItem) && 
            !GemLibrary.instance.IsColorBombItem(cell.gem.libItem) && 
            !GemLibrary.instance.IsBirdItem(cell.gem.libItem) &&
            !GemLibrary.instance.IsFishItem(cell.gem.libItem) &&
            !GemLibrary.instance.IsCatBombItem(cell.gem.libItem) &&
            !GemLibrary.instance.IsTimerBombItem(cell.gem.libItem)));
    }
}
