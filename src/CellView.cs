/*
 * Builds and maintains the visuals of one board cell from its CellData. Load reads the cell's
 * flags and calls a private Add method for each element, which either pops an animated clip from a
 * ContentHelper pool or instantiates a prefab as a child of this object. Each Add method also
 * reparents the whole cell view to the back, front or high-front layer, so the last element added
 * in Load decides the layer. Later game events call the public Transform, Remove, Delete and Blow
 * methods, which return clips to the pools they came from and may hand break-apart parts to a
 * caller-supplied animation function. Cleanup pushes every clip still held back to its pool and
 * destroys the object.
 */
using System;

public class CellView : UnityEngine.MonoBehaviour
{
	private const float SCALE = 0.4f;

	public CellData cell;

	private UnityEngine.Transform backLayer;

	private UnityEngine.Transform frontLayer;

	private UnityEngine.Transform highFrontLayer;

	/// <summary>
	/// Library item the current shell clip was built from. TransformShell uses it to find the pool
	/// that shellMC goes back to, because cell.shell may already hold the next shell by then.
	/// </summary>
	private CellElementLibItem lastShell;

	/// <summary>
	/// Same role as lastShell, for blockMC and TransformBlock.
	/// </summary>
	private CellElementLibItem lastBlock;

	private MovieClip shellMC;

	/// <summary>
	/// Pool that shellMC was popped from, kept so Cleanup can push the clip back. The other
	/// PoolHelper fields play the same role for their clips.
	/// </summary>
	private MovieClipPoolHelper shellPoolHelper;

	private MovieClip blockMC;

	private MovieClipPoolHelper blockPoolHelper;

	private MovieClip fetterMC;

	private MovieClipPoolHelper fetterPoolHelper;

	private MovieClip quicksandMC;

	private MovieClipPoolHelper quicksandPoolHelper;

	/// <summary>
	/// Loaded in Start, so CreateSingleQuicksandSprite must not run before Start has.
	/// </summary>
	private UnityEngine.GameObject quicksandSpritePrefab;

	/// <summary>
	/// Stand-alone quicksand sprite parented to frontLayer rather than to this view, so destroying
	/// the cell view leaves it in place. Only DestroySingleQuicksandSprite removes it.
	/// </summary>
	private UnityEngine.GameObject quicksandSpriteGO;

	/// <summary>
	/// Found inside the tornado prefab by AddTornado; it stays null on cells without a tornado.
	/// </summary>
	private UILabel tornadoCounterLabel;

	private UnityEngine.GameObject dirtPrefab;

	private DirtViewController dirtVC;

	private UnityEngine.GameObject chestPrefab;

	public ChestViewController chestVC;

	public WhirlController whirlController;

	/// <summary>
	/// Set only when the cell has a snitch start position. The gate show and hide methods do
	/// nothing while it is null.
	/// </summary>
	private UnityEngine.GameObject snitchGenerator;

    private void Start()
	{
		quicksandSpritePrefab = UnityEngine.Resources.Load<UnityEngine.GameObject>("SpecialTiles/quicksand_sprite");
	}

	/// <summary>
	/// Stores the three layer transforms for later reparenting, then adds one visual per element
	/// flag. The order matters because each Add call moves this view to its own layer and the last
	/// one wins. A cell with a block and a portal ends in backLayer, while one with a shell and a
	/// floor ends in highFrontLayer. A fetter is skipped on mechanics bodies.
	/// </summary>
	public void Load(CellData cell, UnityEngine.Transform backLayer, UnityEngine.Transform frontLayer, UnityEngine.Transform highFrontLayer)
	{
		this.cell = cell;
		this.backLayer = backLayer;
		this.frontLayer = frontLayer;
		this.highFrontLayer = highFrontLayer;
		// Default layer for a cell with no elements; any Add method below may override it.
		base.transform.parent = backLayer;
		if (cell.shell != null)
		{
			AddShell(cell.shell, cell.shellColor);
		}
		if (cell.block != null)
		{
			AddBlock(cell.block);
		}
		if (cell.HasDirt)
		{
			AddDirt(cell.dirt);
		}
		if (cell.chest != null)
		{
			AddChest(cell.chest);
		}
		if (cell.hasFetter && !cell.isMechanicsBody)
		{
			AddFetter();
		}
		if (cell.hasChameleon)
		{
			AddChameleon();
		}
		if (cell.hasRuneReceiver)
		{
			AddRuneReceiver();
		}
		if (cell.hasQuicksand)
		{
			AddQuicksand();
		}
		if (cell.hasTornado)
		{
			AddTornado();
		}
		if (cell.hasPortal)
		{
			AddPortal();
		}
		if (cell.hasFloor)
		{
			AddFloor();
		}
		if (cell.hasGenerator)
		{
			AddGenerator();
		}
		if (cell.hasSnitchStartPosition)
		{
			// AddQuicksand runs HideSnitchGate before the generator exists, where it does nothing.
			// Quicksand is therefore folded into canShow here, along with dirt and a sand
			// generator, to keep the output gate hidden.
			AddSnitchGenerator(false, !cell.HasDirt && !cell.hasQuicksand && !cell.hasSandGenerator);
		}
		if (cell.hasHungryCatPosition)
		{
			// No view is built for this flag; it only disables the cell data.
			cell.enabled = false;
		}
	}

    /// <summary>
    /// Colored shells come from the pool for the shell's color, and plain ones from the shared cell
    /// content. The clip is scaled to 0.4 and shifted left by half and up by half of its scaled
    /// sprite size. A 100x80 sprite gives a width of 40 and a height of 32, so the clip sits at
    /// (-20, 16, 0). The method ends by moving the view to backLayer.
    /// </summary>
    private void AddShell(CellElementLibItem shell, ColorLibItem color = null)
	{
		if (shell.isColored)
		{
			shellPoolHelper = ContentHelper.instance.GetColor(color).GetShell(shell).shell;
			shellMC = shellPoolHelper.Pop();
		}
		else
		{
			shellPoolHelper = ContentHelper.instance.cellContent.GetShell(shell).shell;
			shellMC = shellPoolHelper.Pop();
		}
		shellMC.transform.parent = base.transform;
		shellMC.GotoAndStop("_normal");
		shellMC.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		tk2dSprite sprite = shellMC.GetComponentInChildren<tk2dSprite>();
		// The sprite is reset to its clip's origin, so the bounds-based offset below is measured
		// from that point.
		sprite.transform.localPosition = UnityEngine.Vector3.zero;
		float width = sprite.GetBounds().size.x * 0.4f;
		float height = sprite.GetBounds().size.y * 0.4f;
		shellMC.transform.localPosition = new UnityEngine.Vector3(0f - width * 0.5f, height * 0.5f, 0f);
		lastShell = shell;
		base.transform.parent = backLayer;
	}

    /// <summary>
    /// Uses the same sizing and half-size offset as AddShell, but at z -20. A library item flagged
    /// isBlock sends the view to highFrontLayer; any other sends it to frontLayer.
    /// </summary>
    private void AddBlock(CellElementLibItem block)
	{
		blockPoolHelper = ContentHelper.instance.cellContent.GetBlock(block).shell;
		blockMC = blockPoolHelper.Pop();
		blockMC.transform.parent = base.transform;
		blockMC.GotoAndStop("_normal");
		blockMC.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		tk2dSprite sprite = blockMC.GetComponentInChildren<tk2dSprite>();
		sprite.transform.localPosition = UnityEngine.Vector3.zero;
		float width = sprite.GetBounds().size.x * 0.4f;
		float height = sprite.GetBounds().size.y * 0.4f;
		blockMC.transform.localPosition = new UnityEngine.Vector3(0f - width * 0.5f, height * 0.5f, -20f);
		lastBlock = block;
		if (block.isBlock)
		{
			base.transform.parent = highFrontLayer;
		}
		else
		{
			base.transform.parent = frontLayer;
		}
	}

    /// <summary>
    /// Adds the snitch only to the cell's element list; no visual is created here.
    /// </summary>
    public void AddSnitch()
	{
		cell.elements.Add(CellElementLibrary.instance.snitchItem);
	}

    /// <summary>
    /// Instantiates a fresh copy of the SnitchGenerator resource under this view at zero offset and
    /// unit scale. For an input generator the input gate is switched on; otherwise the output gate
    /// follows canShow. It ends by showing the grey snitch when the cell data has one.
    /// </summary>
    private void AddSnitchGenerator(bool isInput, bool canShow)
	{
		snitchGenerator = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("SnitchGenerator")) as UnityEngine.GameObject;
		// Renaming drops the "(Clone)" suffix that Unity adds to instances. SetGreySnitchVisible
		// relies on this exact name when it looks the child up.
		snitchGenerator.name = "SnitchGenerator";
		snitchGenerator.transform.parent = base.transform;
		snitchGenerator.transform.localPosition = UnityEngine.Vector3.zero;
		snitchGenerator.transform.localScale = UnityEngine.Vector3.one;
		if (isInput)
		{
			snitchGenerator.transform.Find("gateInput").gameObject.SetActive(true);
		}
		else
		{
			snitchGenerator.transform.Find("gateOutput").gameObject.SetActive(canShow);
		}
		TryRestoreGreySnitch();
	}

    public void ShowSnitchGate()
	{
		if (snitchGenerator != null)
		{
			snitchGenerator.transform.Find("gateOutput").gameObject.SetActive(true);
		}
	}

    /// <summary>
    /// Hiding the output gate also hides the grey snitch, while ShowSnitchGate leaves the snitch as
    /// it is. TryRestoreGreySnitch brings it back.
    /// </summary>
    public void HideSnitchGate()
	{
		if (snitchGenerator != null)
		{
			snitchGenerator.transform.Find("gateOutput").gameObject.SetActive(false);
			TrySetSnitchVisible(false);
		}
	}

    /// <summary>
    /// Pops the shared fetter clip and sizes it the same way as AddShell, at z -11, then moves the
    /// view to frontLayer.
    /// </summary>
    private void AddFetter()
	{
		fetterPoolHelper = ContentHelper.instance.cellContent.fetterShell;
		fetterMC = fetterPoolHelper.Pop();
		fetterMC.transform.parent = base.transform;
		fetterMC.GotoAndStop("_normal");
		fetterMC.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		tk2dSprite sprite = fetterMC.GetComponentInChildren<tk2dSprite>();
		sprite.transform.localPosition = UnityEngine.Vector3.zero;
		float width = sprite.GetBounds().size.x * 0.4f;
		float height = sprite.GetBounds().size.y * 0.4f;
		fetterMC.transform.localPosition = new UnityEngine.Vector3(0f - width * 0.5f, height * 0.5f, -11f);
		base.transform.parent = frontLayer;
	}

    /// <summary>
    /// The dirt prefab is loaded on first use and cached per cell view. Only the world z of the new
    /// instance is changed, to -20; its x and y stay where instantiation put them. The controller
    /// receives the dirt item id and the cell data through SetInitialState.
    /// </summary>
    private void AddDirt(CellElementLibItem dirtItem)
	{
		if (dirtPrefab == null)
		{
			dirtPrefab = UnityEngine.Resources.Load<UnityEngine.GameObject>("SpecialTiles/dirt");
		}
		UnityEngine.GameObject dirtGO = UnityEngine.Object.Instantiate(dirtPrefab);
		dirtGO.transform.parent = base.transform;
		dirtGO.transform.position = new UnityEngine.Vector3(dirtGO.transform.position.x, dirtGO.transform.position.y, -20f);
		base.transform.parent = frontLayer;
		dirtVC = dirtGO.GetComponent<DirtViewController>();
		dirtVC.SetInitialState(dirtItem.id, cell);
	}

    /// <summary>
    /// Same lazy prefab load and setup as AddDirt, without the z change. The ChestViewController is
    /// stored for later Transform and Remove calls.
    /// </summary>
    private void AddChest(CellElementLibItem chestItem)
	{
		if (chestPrefab == null)
		{
			chestPrefab = UnityEngine.Resources.Load<UnityEngine.GameObject>("SpecialTiles/chest");
		}
		UnityEngine.GameObject chestGO = UnityEngine.Object.Instantiate(chestPrefab);
		chestGO.transform.parent = base.transform;
		base.transform.parent = frontLayer;
		chestVC = chestGO.GetComponent<ChestViewController>();
		chestVC.SetInitialState(chestItem.id, cell);
	}

    /// <summary>
    /// Shows the whirl after making sure one exists. AddWhirlStealthy on its own leaves the whirl's
    /// active state as the prefab set it.
    /// </summary>
    public void AddWhirl()
	{
		WhirlController whirl = AddWhirlStealthy();
		whirl.gameObject.SetActive(true);
	}

    /// <summary>
    /// Creates the whirl once per view and returns the existing controller on later calls. The
    /// instance is placed at this view's world position before parenting, so it stays over the
    /// cell, and the view moves to highFrontLayer. The controller keeps a back-reference to this
    /// view.
    /// </summary>
    public WhirlController AddWhirlStealthy()
	{
		if (whirlController == null)
		{
			UnityEngine.GameObject whirlGO = UnityEngine.Object.Instantiate(WhirlsManager.WhirlPrefab);
			whirlGO.transform.position = base.transform.position;
			whirlGO.transform.SetParent(base.transform);
			base.transform.SetParent(highFrontLayer);
			whirlController = whirlGO.GetComponent<WhirlController>();
			whirlController.originalCellView = this;
		}
		return whirlController;
	}

    /// <summary>
    /// Plays the whirl's death animation and forgets the controller, then clears the whirl from the
    /// cell data. The cell data is cleared even when no controller is held.
    /// </summary>
    public void RemoveWhirl(bool isSilently = true)
	{
		if (whirlController != null)
		{
			whirlController.PlayDeathAnimation(isSilently);
			whirlController = null;
		}
		if (cell != null)
		{
			cell.RemoveWhirl();
		}
	}

    /// <summary>
    /// Like RemoveWhirl, but it plays no animation and leaves the controller object untouched; only
    /// this view and the cell data forget it.
    /// </summary>
    public void DetachWhirl()
	{
		whirlController = null;
		if (cell != null)
		{
			cell.RemoveWhirl();
		}
	}

    /// <summary>
    /// Passes the optional callback to the dirt controller's Kill and drops the reference, so a
    /// second call does nothing.
    /// </summary>
    public void RemoveDirt(System.Action callback = null)
	{
		if (dirtVC != null)
		{
			dirtVC.Kill(callback);
			dirtVC = null;
		}
	}

    /// <summary>
    /// Same pattern as RemoveDirt, passing both callbacks to the chest controller.
    /// </summary>
    public void RemoveChest(System.Action OnChestOpen = null, System.Action OnTreasuresDestroy = null)
	{
		if (chestVC != null)
		{
			chestVC.Kill(OnChestOpen, OnTreasuresDestroy);
			chestVC = null;
		}
	}

    public void RedrawDirtBorder(bool bSilently = false)
	{
		if (dirtVC != null)
		{
			dirtVC.ShowBorder(bSilently);
		}
	}

    /// <summary>
    /// Instantiates the rune receiver prefab and shows its arrow sprite at pixel-perfect size. Its
    /// y is -CELL_HEIGHT/2 + spriteHeight/2. With a cell height of 80 and a sprite 20 tall that is
    /// -30, so a sprite centered on its origin rests on the cell's lower edge. The view then moves
    /// to highFrontLayer.
    /// </summary>
    private void AddRuneReceiver()
	{
		UnityEngine.GameObject cellAnimation = ContentHelper.instance.cellContent.GetRuneReceiver();
		UnityEngine.GameObject cellGO = UnityEngine.Object.Instantiate(cellAnimation);
		cellGO.transform.parent = base.transform;
		tk2dSprite sprite = cellGO.GetComponentInChildren<tk2dSprite>();
		sprite.SetSprite("ico_arrow_down_item");
		sprite.MakePixelPerfect();
		sprite.transform.localPosition = UnityEngine.Vector3.zero;
		float spriteHeight = sprite.GetBounds().size.y;
		cellGO.transform.localPosition = new UnityEngine.Vector3(0f, (0f - PlayPanel.CELL_HEIGHT) * 0.5f + spriteHeight * 0.5f, -2f);
		base.transform.parent = highFrontLayer;
	}

    /// <summary>
    /// Works like AddRuneReceiver, but the half sprite height is subtracted. For a cell height of
    /// 80 and a sprite 20 tall, y is -50, so a centered sprite hangs just below the cell's lower
    /// edge.
    /// </summary>
    private void AddFloor()
	{
		UnityEngine.GameObject cellAnimation = ContentHelper.instance.cellContent.GetFloor();
		UnityEngine.GameObject cellGO = UnityEngine.Object.Instantiate(cellAnimation);
		cellGO.transform.parent = base.transform;
		tk2dSprite sprite = cellGO.GetComponentInChildren<tk2dSprite>();
		sprite.SetSprite("tile_foot");
		sprite.MakePixelPerfect();
		sprite.transform.localPosition = UnityEngine.Vector3.zero;
		float spriteHeight = sprite.GetBounds().size.y;
		cellGO.transform.localPosition = new UnityEngine.Vector3(0f, (0f - PlayPanel.CELL_HEIGHT) * 0.5f - spriteHeight * 0.5f, -3f);
		base.transform.parent = highFrontLayer;
	}

    /// <summary>
    /// Pops a gem generator clip and scales it to 0.4. It is offset left by half its scaled width
    /// and placed at y = CELL_HEIGHT/2, the top of the cell, at z -3. The clip is kept only as a
    /// child of this view, and the view moves to highFrontLayer.
    /// </summary>
    private void AddGenerator()
	{
		MovieClip generatorMC = ContentHelper.instance.cellContent.gemGenerator.Pop();
		generatorMC.transform.parent = base.transform;
		generatorMC.GotoAndStop("_normal");
		generatorMC.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		tk2dSprite sprite = generatorMC.GetComponentInChildren<tk2dSprite>();
		sprite.transform.localPosition = UnityEngine.Vector3.zero;
		float width = sprite.GetBounds().size.x * 0.4f;
		generatorMC.transform.localPosition = new UnityEngine.Vector3(0f - width * 0.5f, PlayPanel.CELL_HEIGHT * 0.5f, -3f);
		base.transform.parent = highFrontLayer;
	}

    /// <summary>
    /// Plays the "_born" animation and stops on "_normal" when it ends. Placement uses the cell
    /// size rather than the sprite bounds, putting the clip's origin at (-CELL_WIDTH/2,
    /// CELL_HEIGHT/2, -19), the cell's top-left corner. The view then moves to frontLayer and the
    /// snitch output gate is hidden.
    /// </summary>
    private void AddQuicksand()
	{
		quicksandPoolHelper = ContentHelper.instance.cellContent.quicksandShell;
		quicksandMC = quicksandPoolHelper.Pop();
		quicksandMC.transform.parent = base.transform;
		System.Action endAction = delegate
		{
			quicksandMC.GotoAndStop("_normal");
		};
		quicksandMC.Play("_born", "_normal", endAction);
		quicksandMC.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		float cellWidth = PlayPanel.CELL_WIDTH;
		float cellHeight = PlayPanel.CELL_HEIGHT;
		quicksandMC.transform.localPosition = new UnityEngine.Vector3((0f - cellWidth) * 0.5f, cellHeight * 0.5f, -19f);
		base.transform.parent = frontLayer;
		HideSnitchGate();
	}

    /// <summary>
    /// Same placement as AddQuicksand, but it jumps straight to "_normal" and leaves the snitch
    /// gate as it is.
    /// </summary>
    public void AddQuicksandSilently()
	{
		quicksandPoolHelper = ContentHelper.instance.cellContent.quicksandShell;
		quicksandMC = quicksandPoolHelper.Pop();
		quicksandMC.transform.parent = base.transform;
		quicksandMC.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		float cellWidth = PlayPanel.CELL_WIDTH;
		float cellHeight = PlayPanel.CELL_HEIGHT;
		quicksandMC.transform.localPosition = new UnityEngine.Vector3((0f - cellWidth) * 0.5f, cellHeight * 0.5f, -19f);
		quicksandMC.GotoAndStop("_normal");
		base.transform.parent = frontLayer;
	}

    /// <summary>
    /// Places a single quicksand sprite at this cell's world position under frontLayer. The
    /// animated quicksand clip stays hidden while the sprite exists.
    /// </summary>
    public UnityEngine.Transform CreateSingleQuicksandSprite()
	{
		quicksandSpriteGO = UnityEngine.Object.Instantiate(quicksandSpritePrefab);
		quicksandSpriteGO.transform.position = base.transform.position;
		quicksandSpriteGO.transform.parent = frontLayer;
		if (quicksandMC != null)
		{
			quicksandMC.gameObject.SetActive(false);
		}
		return quicksandSpriteGO.transform;
	}

    /// <summary>
    /// Creates the sprite on the first request and returns the same transform on later calls.
    /// </summary>
    public UnityEngine.Transform GetSingleQuicksandSpriteTransform()
	{
		if (quicksandSpriteGO == null)
		{
			CreateSingleQuicksandSprite();
		}
		return quicksandSpriteGO.transform;
	}

    /// <summary>
    /// Destroys the sprite and shows the animated quicksand clip again, if one is still held.
    /// </summary>
    public void DestroySingleQuicksandSprite()
	{
		if (quicksandSpriteGO != null)
		{
			UnityEngine.Object.Destroy(quicksandSpriteGO);
			quicksandSpriteGO = null;
			if (quicksandMC != null)
			{
				quicksandMC.gameObject.SetActive(true);
			}
		}
	}

    /// <summary>
    /// Loads and instantiates the chameleon background on each call and moves the view to
    /// backLayer.
    /// </summary>
    private void AddChameleon()
	{
		UnityEngine.GameObject cellAnimation = UnityEngine.Resources.Load<UnityEngine.GameObject>("SpecialTiles/chameleon_background");
		UnityEngine.GameObject background = UnityEngine.Object.Instantiate(cellAnimation);
		background.transform.parent = base.transform;
		base.transform.parent = backLayer;
	}

    /// <summary>
    /// Loads the tornado background and keeps the UILabel found among its children, so
    /// SetTornadoCounterText can update it.
    /// </summary>
    private void AddTornado()
	{
		UnityEngine.GameObject cellAnimation = UnityEngine.Resources.Load<UnityEngine.GameObject>("SpecialTiles/tornado_background");
		UnityEngine.GameObject cellGO = UnityEngine.Object.Instantiate(cellAnimation);
		cellGO.transform.parent = base.transform;
		tornadoCounterLabel = cellGO.transform.GetComponentInChildren<UILabel>();
		base.transform.parent = backLayer;
	}

    /// <summary>
    /// On a cell without a tornado there is no label, so only a log line is written.
    /// </summary>
    public void SetTornadoCounterText(string text)
	{
		if (tornadoCounterLabel != null)
		{
			tornadoCounterLabel.text = text;
		}
		else
		{
			UnityEngine.Debug.Log("Tornado label is null");
		}
	}

    /// <summary>
    /// Picks the pool from the cell flags. It uses the input portal if hasPortalInput is set,
    /// otherwise the color-converter output if hasPortalColorConverter is set, otherwise the plain
    /// output. The clip is scaled to 0.4 and played from "_normal".
    /// </summary>
    private void AddPortal()
	{
		CellContent cellContent = ContentHelper.instance.cellContent;
		MovieClip portalMC = ((!cell.hasPortalInput) ? ((!cell.hasPortalColorConverter) ? cellContent.outputPortal.Pop() : cellContent.outputColorConverterPortal.Pop()) : cellContent.inputPortal.Pop());
		portalMC.GetComponent<MovieClipRoot>().enabled = true;
		portalMC.transform.parent = base.transform;
		portalMC.GotoAndStop("_normal");
		portalMC.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		float offsetX = PlayPanel.CELL_WIDTH * 0.4f;
		float halfHeight = PlayPanel.CELL_HEIGHT * 0.5f;
		// x is -(0.4 * CELL_WIDTH) - 2 for every kind, for example -34 for a cell width of 80.
		// Inputs sit at y = -halfHeight + 1, near the bottom edge, and both output kinds sit at y
		// = halfHeight - 5, near the top. z is -1.
		UnityEngine.Vector3 position = ((!cell.hasPortalInput) ? ((!cell.hasPortalColorConverter) ? new UnityEngine.Vector3(0f - offsetX - 2f, halfHeight - 5f, -1f) : new UnityEngine.Vector3(0f - offsetX - 2f, halfHeight - 5f, -1f)) : new UnityEngine.Vector3(0f - offsetX - 2f, 0f - halfHeight + 1f, -1f));
		portalMC.transform.localPosition = position;
		portalMC.Play();
		base.transform.parent = backLayer;
	}

    /// <summary>
    /// Returns the current shell clip to the pool of lastShell, looked up with the cell's current
    /// shell color, and clears both references. A break-apart parts clip is popped and passed to
    /// showPartsFunc with a null second clip and an end action. The caller must invoke that action
    /// for the parts clip to go back to its pool. If the cell data still has a shell, the next one
    /// is built, which also moves the view to backLayer.
    /// </summary>
    public void TransformShell(Action<MovieClip, MovieClip, System.Action> showPartsFunc)
	{
		if (lastShell != null)
		{
			ShellContent shellContent;
			if (lastShell.isColored)
			{
				shellContent = ContentHelper.instance.GetColor(cell.shellColor).GetShell(lastShell);
			}
			else
			{
				shellContent = ContentHelper.instance.cellContent.GetShell(lastShell);
			}
			shellContent.shell.Push(shellMC);
			shellMC = null;
			lastShell = null;
			MovieClip partsFront = shellContent.partsFront.Pop();
			partsFront.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
			// The parts clip is not reparented. Its position is this view's local position plus
			// the same top-left offset that quicksand uses, at z -5, which matches the cell when
			// the clip shares this view's parent.
			partsFront.transform.localPosition = base.transform.localPosition + new UnityEngine.Vector3((0f - PlayPanel.CELL_WIDTH) * 0.5f, PlayPanel.CELL_HEIGHT * 0.5f, -5f);
			System.Action endAction = delegate
			{
				shellContent.partsFront.Push(partsFront);
			};
			showPartsFunc(partsFront, null, endAction);
		}
		if (cell.shell != null)
		{
			AddShell(cell.shell, cell.shellColor);
		}
	}

    /// <summary>
    /// Same flow as TransformShell, but for blocks, using the block pool from the uncolored cell
    /// content. The parts clip goes to this view's local position with no half-size offset. If a
    /// block remains, AddBlock rebuilds it and picks its layer again.
    /// </summary>
    public void TransformBlock(Action<MovieClip, MovieClip, System.Action> showPartsFunc)
	{
		if (lastBlock != null)
		{
			ShellContent lastContent = ContentHelper.instance.cellContent.GetBlock(lastBlock);
			lastContent.shell.Push(blockMC);
			blockMC = null;
			lastBlock = null;
			MovieClip partsFront = lastContent.partsFront.Pop();
			partsFront.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
			partsFront.transform.localPosition = base.transform.localPosition + new UnityEngine.Vector3(0f, 0f, -5f);
			System.Action endAction = delegate
			{
				lastContent.partsFront.Push(partsFront);
			};
			showPartsFunc(partsFront, null, endAction);
		}
		if (cell.block != null)
		{
			AddBlock(cell.block);
		}
	}

    /// <summary>
    /// Delegates to the dirt controller's SetPrevState and does nothing when the cell has no dirt.
    /// TransformChest does the same for the chest.
    /// </summary>
    public void TransformDirt()
	{
		if (dirtVC != null)
		{
			dirtVC.SetPrevState();
		}
	}

    public void TransformChest()
	{
		if (chestVC != null)
		{
			chestVC.SetPrevState();
		}
	}

    /// <summary>
    /// Expects a fetter clip to be present, because it pushes fetterMC back to the fetter pool
    /// without checking. It then shows fetter parts through showPartsFunc, as TransformBlock does.
    /// The view's layer is not changed.
    /// </summary>
    public void BlowFetter(Action<MovieClip, MovieClip, System.Action> showPartsFunc)
	{
		ContentHelper.instance.cellContent.fetterShell.Push(fetterMC);
		fetterMC = null;
		MovieClip partsFront = ContentHelper.instance.cellContent.fetterPartsFront.Pop();
		partsFront.transform.localScale = new UnityEngine.Vector3(0.4f, 0.4f);
		partsFront.transform.localPosition = base.transform.localPosition + new UnityEngine.Vector3(0f, 0f, -5f);
		System.Action endAction = delegate
		{
			ContentHelper.instance.cellContent.fetterPartsFront.Push(partsFront);
		};
		showPartsFunc(partsFront, null, endAction);
	}

    /// <summary>
    /// The clip is moved into a local and the field is cleared at once, so AddQuicksand or Cleanup
    /// no longer see it while "_dead" plays. When the animation ends, the clip returns to the pool
    /// and the callback runs. quicksandMC must be non-null on entry.
    /// </summary>
    public void DeleteQuicksand(System.Action callback = null)
	{
		MovieClip deadQuicksandMC = quicksandMC;
		quicksandMC = null;
		System.Action endAction = delegate
		{
			quicksandPoolHelper.Push(deadQuicksandMC);
			if (callback != null)
			{
				callback();
			}
		};
		deadQuicksandMC.Play("_dead", string.Empty, endAction);
	}

    /// <summary>
    /// Pushes the clip back with no animation; like DeleteQuicksand, it expects a quicksand clip to
    /// be present.
    /// </summary>
    public void DeleteQuicksandSilently()
	{
		quicksandPoolHelper.Push(quicksandMC);
		quicksandMC = null;
	}

    /// <summary>
    /// The callback runs right after AddQuicksand starts the "_born" animation, not when the
    /// animation finishes.
    /// </summary>
    public void ShowQuicksand(System.Action callback)
	{
		AddQuicksand();
		if (callback != null)
		{
			callback();
		}
	}

    /// <summary>
    /// Requires a child named exactly "SnitchGenerator" that has a "greySnitch" child, which
    /// AddSnitchGenerator creates. The Try methods below call this only when cell.hasGreySnitch is
    /// set.
    /// </summary>
    public void SetGreySnitchVisible(bool value)
	{
		base.transform.Find("SnitchGenerator").Find("greySnitch").gameObject.SetActive(value);
	}

    public void TryRestoreGreySnitch()
	{
		if (cell.hasGreySnitch)
		{
			SetGreySnitchVisible(true);
		}
	}

    public void TrySetSnitchVisible(bool value)
	{
		if (cell.hasGreySnitch)
		{
			SetGreySnitchVisible(value);
		}
	}

    /// <summary>
    /// Pushes each clip still held back to the pool it came from. Methods that return a clip
    /// earlier set its field to null, so Cleanup skips that clip. Destroying the GameObject then
    /// removes all remaining children with it.
    /// </summary>
    public void Cleanup()
	{
		if (shellMC != null)
		{
			shellPoolHelper.Push(shellMC);
		}
		if (blockMC != null)
		{
			blockPoolHelper.Push(blockMC);
		}
		if (fetterMC != null)
		{
			fetterPoolHelper.Push(fetterMC);
		}
		if (quicksandMC != null)
		{
			quicksandPoolHelper.Push(quicksandMC);
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
