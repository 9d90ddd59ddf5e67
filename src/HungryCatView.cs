/*
 * Draws a hungry cat on its cell. The cat's phase clip is popped from the pool for its current
 * phase, and background and mouth prefabs are added. Phase four also gets an extra body sprite.
 * ChangeView swaps the clip when the phase changes, and PlayEat goes back to the idle loop through
 * PlayStay.
 */
using UnityEngine;

public class HungryCatView : MonoBehaviour
{
	private const string BACKGROUND_PREFAB_NAME = "HungryCatBackground";
	private const string MOUTH_PREFAB_NAME = "HungryCatMouth";
    private const string BODY_FOR_4_PHASE_PREFAB_NAME = "HungryCatBodyFor4Phase";

    private MovieClip mc;
	private MovieClipPoolHelper currentPool;

	private HungryCatData catData;
    private CellView cellView;

    public Transform HungryCatMouthTransform { get; private set; }

    public void Create(CellView cellView, HungryCatData catData)
    {
        this.cellView = cellView;
        this.catData = catData;
        ContentHelper.instance.InitHungryCat(HungryCatManager.CAT_PHASES_COUNT);
        this.ChangeView();
        this.PlayStay();
    }

    public void CreateBackground()
	{
		var go = Instantiate(Resources.Load(BACKGROUND_PREFAB_NAME)) as GameObject;
		go.transform.parent = cellView.transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;
	}

	public void CreateMouth()
    {
		var go = Instantiate(Resources.Load(MOUTH_PREFAB_NAME)) as GameObject;
		// FeedCatAnimator aims at the mouth's child for the cat's phase, so the mouth prefab needs
		// one child per phase, in phase order.
		HungryCatMouthTransform = go.transform;
		HungryCatMouthTransform.parent = cellView.transform;
		HungryCatMouthTransform.localScale = Vector3.one;
		HungryCatMouthTransform.localPosition = Vector3.zero;
	}

    public void InitCellViewAfterLoadFromSave()
    {
        // Rebinds to the cell view that cellsLayer now holds for the cell at the same row and
        // column in the current level data.
        cellView = PlayPanel.instance.cellsLayer.cellViews[LevelScene.levelData.cells.matrix[cellView.cell.row][cellView.cell.col]];
    }

    public void ChangeView()
	{
		// The old clip goes back to the pool it came from only while it is active.
		if(mc != null && mc.gameObject.activeSelf)
		{
			mc.Stop();
			currentPool.Push(mc);
		}
		
		// Phase 1 uses the pool at index 0.
		currentPool = ContentHelper.instance.HungryCatContent.Cats[catData.CurrentPhase-1];
		mc = currentPool.Pop();
		
		mc.transform.parent = cellView.transform;
		mc.transform.localPosition = new Vector3(-115,133);
	}

	public void PlayStay()
	{
		mc.Play("_stay", "_eat");

        // The body is added only once, under the child named cat_4; its name is set so this lookup
        // finds it next time.
        if (catData.CurrentPhase == HungryCatManager.CAT_PHASE_4 && cellView.transform.Find("cat_4").Find(BODY_FOR_4_PHASE_PREFAB_NAME) == null)
        {
            var body = Instantiate(Resources.Load(BODY_FOR_4_PHASE_PREFAB_NAME)) as GameObject;
            body.transform.parent = cellView.transform.Find("cat_4");
            body.transform.localScale = Vector3.one;
            body.transform.localPosition = new Vector3(18, -75, -1.5f);
            body.transform.GetComponent<tk2dSprite>().scale = Vector3.one * 320;
            body.name = BODY_FOR_4_PHASE_PREFAB_NAME;
        }
    }

	public void PlayEat()
	{
		// When the eat segment ends, the callback restarts the idle segment.
		mc.Play("_eat", "_trans", PlayStay);
	}
}
