/*
 * Models one board cell: its grid position, links to its eight neighbours and its portal partners,
 * the list of library elements placed on it with the flags derived from that list, and the gem it
 * holds. Load fills the elements and flags from a level struct, and the Transform, Add and Remove
 * methods keep each flag or slot in step with the list as play changes it. The IsAllows methods
 * turn those flags into movement and falling rules, and CellDataSaver with RestoreFromSave takes a
 * snapshot of the elements and brings it back.
 */
using System.Collections.Generic;
using UnityEngine;

public class CellData
{
	public CellData topCell;
	public CellData bottomCell;
	public CellData leftCell;
	public CellData rightCell;

	public CellData topLeftCell;
	public CellData topRightCell;
	public CellData bottomLeftCell;
	public CellData bottomRightCell;

	public CellData topPortalCell;

	public CellData bottomPortalCell;

	/// <summary>
	/// What sits on the cell; the has flags and the shell, block, dirt and chest slots are derived
	/// from this list and must be updated along with it.
	/// </summary>
	public List<CellElementLibItem> elements = new List<CellElementLibItem>();
	public float lastGemFallSpeed;
	public bool hitLock;
	public int lockCount { get; set; }
	public bool canHaveGem = true;

	public int row;
	public int col;
	public bool enabled;

	public bool hasGenerator;
	public bool hasFloor;
	public bool hasFetter;
	public bool hasChameleon;
	public bool hasQuicksand;
	public bool hasTornado;
	public bool hasWhirl;
	public bool hasRuneReceiver;
	public bool hasPortal;
	public bool hasPortalInput;
	public bool hasSandGenerator;
	public int portalID;
	public bool hasPortalColorConverter;	
	public bool hasMovableGarbageStartPosition;
	public bool hasAntilineGarbageStartPosition;
	public bool hasBirdStartPosition;
	public bool hasTimerBombStartPosition;

	public CellElementLibItem shell;
	public ColorLibItem shellColor;
	public CellElementLibItem block;
	public CellElementLibItem dirt;
	public CellElementLibItem chest;
	public bool isHighestCell;
	public SnitchMechanics snitchMechanics;
	public bool hasHungryCatPosition;
	public bool isMouse;
	public bool hasGreySnitch;

	private GemData _gem;
	/// <summary>
	/// While the play panel is loaded, a cell with dirt reports no gem even though _gem keeps its
	/// value; the setter always writes _gem.
	/// </summary>
	public GemData gem
	{
		get
		{
			return (PlayPanel.instance != null && PlayPanel.instance.isLoaded && HasDirt
				? null
				: _gem);
		}
		set { _gem = value; }
	}
	public bool hasIvy;
	public bool hasSnitchStartPosition;
	public bool hasSnitch;
	public bool hasBubbleStartPosition;

	public IvyMechanics ivyMechanics;
	public bool isHide;
	public bool isMechanicsBody;
	public bool isUntouchable;
	public bool mustBeFillOnStart;

	public MonoBehaviour mechanics;
	
	public CellData(int row, int col, System.Action<CellData> callback)
	{
		this.row = row;
		this.col = col;

		OnShellRemoved = callback;
	}

	/// <summary>
	/// Called by TransformShell once the last shell stage is gone, with this cell as the argument.
	/// </summary>
	private System.Action<CellData> OnShellRemoved;

	/// <summary>
	/// Built in Load from the neighbour fields as they are at that moment, clockwise from the top;
	/// a neighbour that is null then stays null in the list.
	/// </summary>
	private List<CellData> neighbors;

	/// <summary>
	/// Neighbour links must be set before Load, because the neighbors list copies them here;
	/// elements are appended, so Load expects an empty list.
	/// </summary>
	public void Load(FieldCellStruct source)
	{
		enabled = true;

		foreach (int item in source.elements)
		{
			elements.Add(CellElementLibrary.instance.GetItem(item));
		}

		var lib = CellElementLibrary.instance;
		hasGenerator = elements.Contains(lib.generatorItem);
		hasFloor = elements.Contains(lib.floorItem);
		hasFetter = elements.Contains(lib.fetterItem);
		hasChameleon = elements.Contains(lib.chameleonItem);
		hasQuicksand = elements.Contains(lib.quicksandItem);
		hasTornado = elements.Contains(lib.tornadoItem);
		hasWhirl = elements.Contains(lib.whirlItem);
		hasRuneReceiver = elements.Contains(lib.runeRecieverItem);
		hasMovableGarbageStartPosition = elements.Contains(lib.movableGarbageStartPositionItem);
		hasAntilineGarbageStartPosition = elements.Contains(lib.antilineGarbageStartPositionItem);
		hasBirdStartPosition = elements.Contains(lib.birdStartPosition);
		hasPortalColorConverter = elements.Contains(lib.colorConverterPortalItem);
		hasTimerBombStartPosition = elements.Contains(lib.timerBombStartPosition);
		// A portal id of 0 means no portal; the input flag and the portal id are read only when a
		// portal is present.
		hasPortal = (source.portal.id != 0);

		// A colour value of 0 means no coloured shell and gives a null shellColor.
		this.shellColor = source.colorShell.color != 0 ? ColorLibrary.instance.GetItem(source.colorShell.color) : null;

		hasIvy = elements.Contains(lib.ivy);
		hasSnitchStartPosition = elements.Contains(lib.snitchStartPosition);
		hasSnitch = elements.Contains(lib.snitchItem);
		hasSandGenerator = elements.Contains(lib.sandGeneratorItem);

		hasBubbleStartPosition = elements.Contains(lib.bubbleStartPositionItem);
		hasHungryCatPosition = elements.Contains(lib.hungryCatPosition);
		mustBeFillOnStart = elements.Contains(lib.fillOnStartItem);
		

		if (hasPortal)
		{
			hasPortalInput = source.portal.isInput;
			portalID = source.portal.id;
        }

		UpdateShell();
		UpdateBlock();
        UpdateDirt();
        UpdateChest();

		neighbors = new List<CellData>()
        {
			topCell,
			topRightCell,
			rightCell,
			bottomRightCell,
			bottomCell,
			bottomLeftCell,
			leftCell,
			topLeftCell,
		};
	}

	/// <summary>
	/// Takes the first shell element in list order as the current shell, or null if there is none;
	/// UpdateBlock, UpdateDirt and UpdateChest below use the same first-match rule.
	/// </summary>
	private void UpdateShell()
	{
		shell = null;

		foreach (var elem in elements)
		{
			if (elem.isShell)
			{
				shell = elem;
				break;
			}
		}
	}


	private void UpdateBlock()
	{
		block = null;

		foreach (var elem in elements)
		{
			if (elem.isBlock)
			{
				block = elem;
				break;
			}
		}

	}

    private void UpdateDirt()
	{
        dirt = null;

        foreach (var elem in elements)
        {
            if (elem.isDirt)
            {
                dirt = elem;
                break;
            }
        }

    }

    private void UpdateChest()
	{
        chest = null;

        foreach (var elem in elements)
        {
            if (elem.isChest)
            {
                chest = elem;
                break;
            }
        }

    }


    /// <summary>
    /// A gem can leave by swap only if it is present and the cell has neither fetter nor whirl;
    /// because gem reads through the dirt check, a cell with dirt also refuses while loaded.
    /// </summary>
    public bool TestAllowsSwapOutGem()
	{
		return ((gem != null) && (hasFetter == false) && (hasWhirl == false));
	}

	public void SwapGemWith(CellData other)
	{
		// Both reads go through the gem property, so a cell with dirt contributes null while the
		// level is loaded.
		GemData tmp = gem;
		gem = other.gem;
		other.gem = tmp;
	}

	/// <summary>
	/// Row deltas are checked before column deltas, so (1, 1) returns bottomCell; any other pair,
	/// including (0, 0), returns null.
	/// </summary>
	public CellData GetAdjacentCell(int rowDelata, int colDelta)
	{
		if (rowDelata == 1)
		{
			return bottomCell;
		}

		if (rowDelata == -1)
		{
			return topCell;
		}

		if (colDelta == 1)
		{
			return rightCell;
		}

		if (colDelta == -1)
		{
			return leftCell;
		}

		return null;
	}

	public void RemoveFetter()
	{
		elements.Remove(CellElementLibrary.instance.fetterItem);
		hasFetter = false;
	}
	
	public void RemoveQuicksand()
	{
		elements.Remove(CellElementLibrary.instance.quicksandItem);
		hasQuicksand = false;

		// Clearing quicksand also asks the play panel to show the snitch generator for this cell.
		PlayPanel.instance.ShowSnitchGenerator(this);
	}

	/// <summary>
	/// Unlike AddWhirl there is no duplicate check: a second call adds another quicksand entry
	/// while the flag stays true, and one RemoveQuicksand removes only one entry.
	/// </summary>
	public void AddQuicksand()
	{
		elements.Add(CellElementLibrary.instance.quicksandItem);
		hasQuicksand = true;
 	}

	public void RemoveTornado()
	{
		elements.Remove(CellElementLibrary.instance.tornadoItem);
		hasTornado = false;
	}

	public void AddTornado()
	{
		elements.Add(CellElementLibrary.instance.tornadoItem);
		hasTornado = true;
	}

	public void RemoveWhirl()
	{
		if (hasWhirl)
		{
			elements.Remove(CellElementLibrary.instance.whirlItem);
			hasWhirl = false;
		}
	}

	public void AddWhirl()
	{
		if (hasWhirl == false)
		{
			elements.Add(CellElementLibrary.instance.whirlItem);
			hasWhirl = true;
		}
	}

    /// <summary>
    /// Removes the current dirt stage entirely, whereas TransformDirt steps to the next stage.
    /// </summary>
    public void RemoveDirt()
    {
		if (HasDirt)
		{
			elements.Remove(dirt);
			dirt = null;
		}
    }

	public bool HasDirt
	{
		get { return dirt != null; }
	}




	/// <summary>
	/// Steps the shell to its nextCellElement stage and expects a current shell. If a next stage
	/// exists it replaces the old one in elements with the ice sound; otherwise the glass sound
	/// plays, shell becomes null and OnShellRemoved fires.
	/// </summary>
	public void TransformShell()
	{
		elements.Remove(shell);
		shell = CellElementLibrary.instance.GetItem(shell.nextCellElement);

		if (shell != null)
		{
			AudioManager.instance.Play("shell_2_ice");
			elements.Add(shell);
		}
		else
		{
			AudioManager.instance.Play("shell_1_glass");

			OnShellRemoved(this);
		}
	}

	public void TransformBlock()
	{
		elements.Remove(block);
		block = CellElementLibrary.instance.GetItem(block.nextCellElement);

		if (block != null)
		{
			elements.Add(block);
		}
	}

    /// <summary>
    /// Drops the current dirt and, if there was one, replaces it with its next stage; when there is
    /// no next stage dirt becomes null and HasDirt turns false, which also makes gem visible again.
    /// </summary>
    public void TransformDirt()
	{
		elements.Remove(dirt);

		if (HasDirt)
		{
			dirt = CellElementLibrary.instance.GetItem(dirt.nextCellElement);

			if (HasDirt)
			{
				elements.Add(dirt);
			}
        }
    }

	public void TransformChest()
    {
        elements.Remove(chest);

        if (chest != null)
        {
            chest = CellElementLibrary.instance.GetItem(chest.nextCellElement);
					

            if (chest != null)
            {
                elements.Add(chest);
            }
        }
    }

    /// <summary>
    /// A floor normally stops a gem falling straight out, but an input portal overrides the floor;
    /// for example a floor plus an input portal with no other blocker returns true. A guidable gem
    /// on a rune receiver is held, and a disabled cell allows everything.
    /// </summary>
    public bool IsAllowsVerticalFallOut()
	{

		var hasFloorBlock = hasFloor;
		if (hasPortal && hasPortalInput) {
			hasFloorBlock = false;
		}
		var hasCanMoveThroughChestAndWithGuideGem = gem != null && gem.libItem != null && gem.libItem.isGuidable && hasRuneReceiver;
		return !(enabled && (
			hasFloorBlock ||
			hasFetter ||
			block != null ||
			hasQuicksand ||
			hasTornado ||
			hasWhirl ||
			HasDirt ||
			chest != null ||
			hasCanMoveThroughChestAndWithGuideGem));
	}

	/// <summary>
	/// Same blockers as vertical fall-out, except that a floor never prevents a diagonal exit.
	/// </summary>
	public bool IsAllowsDiagonalFallOut()
	{
		var hasCanMoveThroughChestAndWithGuideGem = gem != null && gem.libItem != null && gem.libItem.isGuidable && hasRuneReceiver;
		return !(enabled && (
			hasFetter ||
			block != null ||
			hasQuicksand ||
			hasTornado ||
			hasWhirl ||
			HasDirt ||
			 chest != null ||
            hasCanMoveThroughChestAndWithGuideGem));
	}

	/// <summary>
	/// Movement adds the mechanics body and sand generator as blockers, and ignores the floor and
	/// the rune receiver rule.
	/// </summary>
	public bool IsAllowsForMovement()
	{
		return !(enabled && (
			hasFetter ||
			isMechanicsBody ||
            hasTornado ||
			block != null ||
			hasQuicksand ||
            hasSandGenerator ||
            HasDirt ||
			 chest != null ||
            hasWhirl));
	}

	/// <summary>
	/// A whirl does not stop a gem falling in, though it does stop it falling out.
	/// </summary>
	public bool IsAllowsVerticalFallIn()
	{
		return !(enabled && (
			hasFetter ||
			block != null ||
			hasQuicksand ||
			hasTornado ||
			HasDirt ||
			chest != null));
	}

    public bool hasMovableGarbageGem
	{
		get
		{
			return ((gem != null) && GemLibrary.instance.IsMovableGarbageItem(gem.libItem));
		}
	}

	public bool hasAntilineGarbageGem
	{
		get
		{
			return ((gem != null) && GemLibrary.instance.IsAntilineGarbageItem(gem.libItem));
		}
	}

	public bool hasDirtyBubble
	{
		// Reads _gem directly, because the gem property hides the gem whenever dirt is present
		// while loaded.
		get { return HasDirt && _gem != null && GemLibrary.instance.IsBubbleItem(_gem.libItem); }
	}

	public bool hasBubble
	{
		get { return gem != null && GemLibrary.instance.IsBubbleItem(gem.libItem); }
	}

	public bool hasBirdGem
	{
		get { return gem != null && GemLibrary.instance.IsBirdItem(gem.libItem); }
	}

	public bool hasSnitchGem
	{
		get { return gem != null && GemLibrary.instance.IsSnitchItem(gem.libItem); }
	}

	public bool hasGarbageFirstLevel
	{
		get { return gem != null && GemLibrary.instance.IsGarbateFirstLevel(gem.libItem); }
	}

	public bool hasGarbageSecondLevel
	{
		get { return gem != null && GemLibrary.instance.IsGarbateSecondLevel(gem.libItem); }
	}

	public bool hasGarbageThirdLevel
	{
		get { return gem != null && GemLibrary.instance.IsGarbateThirdLevel(gem.libItem); }
	}

	public bool hasTimerBomb
	{
		get { return gem != null && GemLibrary.instance.IsTimerBombItem(gem.libItem); }
	}

	/// <summary>
	/// Returns a fresh copy of the eight neighbour slots, nulls included, so callers may change it;
	/// withSelf appends this cell last.
	/// </summary>
	public List<CellData> GetNeighborsList(bool withSelf = false)
	{
		List<CellData> list = new List<CellData>(neighbors);

		if(withSelf)
		{
			list.Add(this);
		}

		return list;
	}

	public bool IsNeighbors(CellData cell)
	{
		return (neighbors.IndexOf(cell) > -1);
	}

	/// <summary>
	/// Straight-line distance in cells; from row 0, col 0 to row 4, col 3 it gives sqrt(9 + 16) =
	/// 5.
	/// </summary>
	public static float GetNormalDistance(CellData startCell, CellData targetCell)
	{
		int targetCol = targetCell.col;
		int targertRow = targetCell.row;
		
		int startCol = startCell.col;
		int startRow = startCell.row;
		
		float deltaX = (targetCol - startCol) * (targetCol - startCol);
		float deltaY = (targertRow - startRow) * (targertRow - startRow);
		
		return (float)(System.Math.Sqrt(deltaX + deltaY));
    }

    /// <summary>
    /// The cell takes the saver's list object itself, not a copy. Only the fetter, chameleon,
    /// quicksand, tornado and whirl flags and the four element slots are rederived; other flags
    /// keep their current values, and the gem is cleared.
    /// </summary>
    public void RestoreFromSave(CellDataSaver data)
    {
        CellElementLibrary lib = CellElementLibrary.instance;

        elements = data.elements;

        hasFetter = (data.elements.IndexOf(lib.fetterItem) >= 0);
        hasChameleon = (data.elements.IndexOf(lib.chameleonItem) >= 0);
        hasQuicksand = (data.elements.IndexOf(lib.quicksandItem) >= 0);
        hasTornado = (data.elements.IndexOf(lib.tornadoItem) >= 0);
        hasWhirl = (data.elements.IndexOf(lib.whirlItem) >= 0);
        isMouse = data.isMouse;
		hasGreySnitch = data.hasGreySnitch;
		UpdateShell();
        UpdateBlock();
        UpdateDirt();
        UpdateChest();

        gem = null;
    }
}


/// <summary>
/// Snapshot of a cell's position, element list and two state flags; the constructor copies the
/// element list, so later changes to the cell do not alter the saved one.
/// </summary>
public class CellDataSaver
{
    public int row;
    public int col;

    public List<CellElementLibItem> elements;
    public bool isMouse;
    public bool hasGreySnitch;
    public CellDataSaver(CellData data)
    {
        this.row = data.row;
        this.col = data.col;
        this.isMouse = data.isMouse;
		this.hasGreySnitch = data.hasGreySnitch;

        elements = new List<CellElementLibItem>(data.elements);
    }
}
