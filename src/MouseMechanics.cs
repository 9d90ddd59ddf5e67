/*
 * Moves a mouse along its row toward the cheese at the row's end. Load marks the starting cell and
 * listens for completed hits. A hit in the mouse's row pushes checkingCell right over free cells
 * and locks each one. Each frame the mouse takes one tweened step while checkingCell lies ahead.
 * The step carries its gem reference and body flags to the next cell and releases the cell it
 * left. On the row's last enabled cell the mouse is collected and removed; Clear instead undoes
 * every lock.
 */
using UnityEngine;
using PFExtensions;

public class MouseMechanics : MonoBehaviour
{
    private const float ADDITIONAL_SCENE_SCALE = 0.8f;

    private CellData checkingCell;
    private MouseMechanicsCheese cheese;
    public CellData mouseCell;
    private MouseView mouseView;

    private TweenPosition animator;

    private bool CanMoveRight
    {
        // Evaluated only after IsCheckingLastCell is false, so the right cell exists.
        get { return checkingCell.rightCell.gem == null && checkingCell.rightCell.block == null && !checkingCell.rightCell.hasQuicksand && !checkingCell.rightCell.HasDirt && !checkingCell.rightCell.hasTornado && checkingCell.rightCell.chest == null; }
    }

    private bool IsCheckingLastCell
    {
        get { return checkingCell.rightCell == null || !checkingCell.rightCell.enabled; }
    }

    private bool IsOnLastCell
    {
        get { return mouseCell.rightCell == null || !mouseCell.rightCell.enabled; }
    }

    private bool IsOnFirstCell
    {
        get { return mouseCell.leftCell == null; }
    }

    /// <summary>
    /// Start reads mouseCell, so Load has to run before the first frame.
    /// </summary>
    private void Start()
    {
        var go = Instantiate(Resources.Load("mouse")) as GameObject;
        mouseView = go.GetComponent<MouseView>();
        animator = mouseView.GetComponent<TweenPosition>();
        InitStartPosition();
        // The gem leaves the level's gem list but stays on the cell and moves with the mouse;
        // Clear adds it back.
        if (mouseCell.gem != null)
        {
            LevelScene.levelData.gems.RemoveGem(mouseCell.gem);
        }
    }

    public bool NeedMoveRight
    {
        get { return mouseCell.col < checkingCell.col; }
    }

    private void Update()
    {
        TryMoveRight();
    }

    public void Load(CellData cellData)
    {
        mouseCell = cellData;
        cheese = MouseMechanicsCheese.Create(mouseCell);
        PlayPanel.instance.onHitCellComplete += StartCheckCanMoveRight;
        PlayPanel.instance.mouseMechanicsList.Add(this);
        checkingCell = mouseCell;
        SetupBodyCell();
        mouseCell.lockCount++;
        // Replaces any existing resize handler instead of adding to it.
        FindObjectOfType<LevelScene>().OnResizeDone = PostResizeScene;
    }
    
    private void PostResizeScene(tk2dCamera tkCamera, GameObject background)
    {
        // If scheduling throws, the resize handler is cleared.
        try
        {
            this.InvokeAfterWaitFrame(() =>
            {
                // One frame later the camera zoom is multiplied by 0.8 and the background scale is
                // divided by 0.8, so a scale of 1 becomes 1.25.
                tkCamera.ZoomFactor *= ADDITIONAL_SCENE_SCALE;
                tkCamera.UpdateCameraMatrix();
                background.GetComponent<tk2dSprite>().scale /= ADDITIONAL_SCENE_SCALE;
            }, 1);
        }
        catch { FindObjectOfType<LevelScene>().OnResizeDone = null; }
    }

	private void InitStartPosition()
    {
		mouseView.transform.parent = PlayPanel.instance.transform.Find("CellLayer");
		mouseView.transform.localPosition = PlayPanel.instance.cellsLayer.cellViews[mouseCell].transform.localPosition;
    }

    private void StartCheckCanMoveRight(CellData hittingCell)
    {
        if (hittingCell.row == mouseCell.row)
        {
            CheckCanMoveRight();
        }
    }

    private void CheckCanMoveRight()
    {
        if (!IsCheckingLastCell && CanMoveRight)
        {
            checkingCell = checkingCell.rightCell;
            checkingCell.lockCount++;
            // Recurses until it reaches a blocked or last cell: with the mouse at column 2, free
            // columns 3 and 4 and a gem at 5, checkingCell ends at column 4, and columns 3 and 4
            // each gain one lock.
            CheckCanMoveRight();
        }
    }

    private void SetupBodyCell()
    {
        mouseCell.mechanics = this;
        mouseCell.isMechanicsBody = true;
        mouseCell.isUntouchable = true;
        mouseCell.hasFetter = true;
		mouseCell.isMouse = true;
    }

    private void ResetBodyCell()
    {
        mouseCell.mechanics = null;
        mouseCell.isMechanicsBody = false;
        mouseCell.isUntouchable = false;
        mouseCell.hasFetter = false;
        mouseCell.isMouse = false;
        // Clearing the gem is why DoStep copies it to the right cell first.
        mouseCell.gem = null;
    }

    private void TryMoveRight()
    {
        if (mouseCell.col < checkingCell.col)
        {
            DoStep();
        }
    }

    private void DoStep()
    {
        // AnimateMoving enables the tween for each step, so a new step waits while it is still
        // enabled.
        if (animator.enabled)
        {
            return;
        }

        // Saving is off during the step, and Stop turns it back on only when the mouse stays on
        // the board.
        PlayPanel.instance.needSave = false;

        PlayPanel.instance.AddInteractionLock("mouse move");
        mouseView.SetRun();

        mouseCell.rightCell.gem = mouseCell.gem;
        ResetBodyCell();
        mouseCell = mouseCell.rightCell;
        SetupBodyCell();

        AnimateMoving(new EventDelegate(() => { Stop(); }));
    }
    
	private void AnimateMoving(EventDelegate onFinish)
    {
		animator.from = animator.to = mouseView.transform.localPosition;
		// Only x changes, to the column times CELL_WIDTH, so column 3 lands at 3 * CELL_WIDTH.
		animator.to.x = mouseCell.col * PlayPanel.CELL_WIDTH;
		// Earlier handlers are removed so that each finish calls Stop once.
		animator.onFinished.Clear();
		animator.onFinished.Add(onFinish);
        animator.enabled = true;
		animator.ResetToBeginning();
		animator.PlayForward();
	}

	private void Stop()
	{
        PlayPanel.instance.RemoveInteractionLock("mouse move");

        if (!IsOnFirstCell)
        {
            // Releases the lock that Load or CheckCanMoveRight put on the cell just left, then
            // lets the board refill that cell.
            mouseCell.leftCell.lockCount--;
            PlayPanel.instance.ProcessCellFillIn(mouseCell.leftCell);
        }

        if (IsOnLastCell)
        {
            BlowMouseGem();
        }
        else
        {
            mouseView.SetIdle();
            PlayPanel.instance.needSave = true;
        }
    }

    private void BlowMouseGem()
    {
        enabled = false;

        cheese.Remove();
        LevelScene.levelData.IncreaseMousesCollectedCount();
        ResetBodyCell();
        // Releases the lock on the final cell before the body is blown.
        mouseCell.lockCount--;
        PlayPanel.instance.BlowMechanicsBody(mouseCell);
        PlayPanel.instance.mouseMechanicsList.Remove(this);
        PlayPanel.instance.onHitCellComplete -= StartCheckCanMoveRight;
        mouseView.Remove();
        Destroy(this);
        PlayPanel.instance.AddInteractionLock("unknown");
        PlayPanel.instance.RemoveInteractionLock("unknown");
    }

    public void Clear()
    {
        LevelScene.levelData.gems.list.Add(mouseCell.gem);
        mouseCell.mechanics = null;
        mouseCell.isMechanicsBody = false;
        mouseCell.isUntouchable = false;
        mouseCell.hasFetter = false;
        // Releases the lock on the mouse's cell, then one lock on each cell up to checkingCell:
        // with the mouse at column 2 and checkingCell at 4, columns 2, 3 and 4 each drop by one.
        mouseCell.lockCount--;
        var lockedCell = mouseCell;
        while (lockedCell != checkingCell)
        {
            lockedCell = lockedCell.rightCell;
            lockedCell.lockCount--;
        }
        mouseView.Remove();
        cheese.Remove();
        this.enabled = false;
        PlayPanel.instance.onHitCellComplete -= StartCheckCanMoveRight;
        Destroy(this);
    }
}
