/*
 * Slides a tutorial cat panel in from the side of the level board, or off and back on the map,
 * placing it from a per-scenario table of cell-based offsets. Start reparents the object beside
 * the play panel and fills listOfCoeffs. Open records the current scenario and step, and
 * OpenAgain, called for each step, starts a delayed coroutine that computes a closed and an opened
 * position from the play panel's final position and tweens between them. The static catOpened flag
 * is shared by the map slide methods. The settings button collider stays disabled from
 * SlideCatOnLevel until the scenario's last step opens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialCatAnimationSlide : WindowAnimation
{
	private Vector3 catSize = new Vector3(0, 0, 0);
	private Vector3 windowCenter = new Vector3(0, 0, 0);
	
	public static readonly float dropWindowDuration = 0.3f;
	private TweenPosition tweenPosition;
	[SerializeField] private GameObject textBubble;
	
	private float catXClosed;
	private float catXOpened;
	private float windowY;
	private float windowZ;

	private int colOfCellsX;
	private int colOfCellsY;
	
	private bool isLandScape;
	private bool isSlideOnly;

	private bool isEndedTutorial = false;
	
	private float prevX;
	private int indexCoef;
	private int indexStepOfCoef;
	[SerializeField] protected OrientationController orientationController;

	public static bool NeedOpenAgain { get; set; }
	public static bool catOpened { get; private set; }
	
	/// <summary>
	/// Indexed as [scenario - 1][step]; each entry holds landscape (index 0) and portrait (index 1)
	/// multipliers in cell sizes, read by OpenAgainEnded.
	/// </summary>
	private List<List<CoefCatTutorial>> listOfCoeffs = new List<List<CoefCatTutorial>>();
	
	private void Start()
	{
		catOpened = false;
		// The mirrored cat returns here, so it neither subscribes to orientation events nor gets a
		// coefficient table.
		if (transform.name.Contains("Tutor_cat_mirror"))
		{
			return;
		}
		
		orientationController = gameObject.transform.parent.GetComponentInParent<OrientationController>();
		orientationController.ToLandscapeEvent += OnChangeOrientationToLandscape;
		orientationController.ToPortraitEvent += OnChangeOrientationToPortrait;

		gameObject.transform.parent = PlayPanel.instance.gameObject.transform.parent;
		gameObject.transform.localScale = new Vector3(1f, 1f, 1f);

		// Integer division gives whole cells; with a play panel 9 cells wide, the last step of
		// most scenarios uses 9 * 2.5 = 22.5.
		colOfCellsX = PlayPanel.instance.width / PlayPanel.CELL_WIDTH;
		colOfCellsY = PlayPanel.instance.height / PlayPanel.CELL_HEIGHT;
		
		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[0].Add(new CoefCatTutorial(1f, 3f, 1f, 3f));
		
		listOfCoeffs[0].Add(new CoefCatTutorial(colOfCellsX * 3f, 3f, colOfCellsX * 3f, 3f));

		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[1].Add(new CoefCatTutorial(0f, 3f, 4f, 3.5f));
		
		listOfCoeffs[1].Add(new CoefCatTutorial(2f, 2f, 2f, 2f));
		
		listOfCoeffs[1].Add(new CoefCatTutorial(colOfCellsX * 2.5f, 2f, colOfCellsX * 2.5f, 2f));

		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[2].Add(new CoefCatTutorial(1f, 3f, 4f, 4f));
		
		listOfCoeffs[2].Add(new CoefCatTutorial(3f, 3f, 5f, 3f));

		listOfCoeffs[2].Add(new CoefCatTutorial(colOfCellsX * 2.5f, 3f, colOfCellsX * 2.5f, 3f));

		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[3].Add(new CoefCatTutorial(2f, 3f, 2f, 3f));

		listOfCoeffs[3].Add(new CoefCatTutorial(4f, 3f, 4f, 3f));

		listOfCoeffs[3].Add(new CoefCatTutorial(colOfCellsX * 2.5f, 3f, colOfCellsX * 2.5f, 3f));
		
		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[4].Add(new CoefCatTutorial(3f, 3f, 3f, 3f));

		listOfCoeffs[4].Add(new CoefCatTutorial(colOfCellsX * 2.5f, 3f, colOfCellsX * 2.5f, 3f));
		
		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[5].Add(new CoefCatTutorial(2f, 3f, 2f, 4f));
		
		listOfCoeffs[5].Add(new CoefCatTutorial(colOfCellsX * 2.5f, 3f, colOfCellsX * 2.5f, 4f));
		
		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[6].Add(new CoefCatTutorial(2f, 3f, 4f, 3f));
		listOfCoeffs[6].Add(new CoefCatTutorial(2f, 3f, 4f, 3f));
		listOfCoeffs[6].Add(new CoefCatTutorial(4f, 3f, 4f, 3f));
		listOfCoeffs[6].Add(new CoefCatTutorial(colOfCellsX * 2.5f, 3f, colOfCellsX * 2.5f, 3f));

		listOfCoeffs.Add(new List<CoefCatTutorial>());
		listOfCoeffs[7].Add(new CoefCatTutorial(-4f, 2.8f, -3f, 1.8f));
		
		listOfCoeffs[7].Add(new CoefCatTutorial(3f, 3f, 4f, 3f));
		
		listOfCoeffs[7].Add(new CoefCatTutorial(colOfCellsX * 2.5f, 3f, colOfCellsX * 2.5f, 3f));
	}

	protected virtual void OnChangeOrientationToLandscape(object sender, System.EventArgs e) {
		
	}

	protected virtual void OnChangeOrientationToPortrait(object sender, System.EventArgs e) {
		
	}

	public void SlideCatOnLevel(bool isLandscape)
	{
		OpenAgain(isLandscape, 0.2f, true);
		LevelScene.instance.GetLevelUI().GetSettingsButton().GetComponent<BoxCollider>().enabled = false;
	}
	
	public void SlideCatOnMapUp()
	{
		if (!catOpened)
		{
			catOpened = true;
			Vector3 newVect = new Vector3(transform.localPosition.x - transform.GetComponent<UIPanel>().width * 2f, 0f, -1f);
			// The guard on catOpened keeps repeated calls from shifting the panel twice. After 0.1
			// s the panel tweens over 1.25 s to its x minus twice the UIPanel width, with y 0 and
			// z -1.
			StartCoroutine(SlideCatOnMapEnded(newVect, 0.1f));
		}
	}
	
	public void SlideCatOnMapDown()
	{
		if (catOpened)
		{
			TutorialController.instance.NotEndedScenario = -1;
			
			catOpened = false;
			Vector3 newVect = new Vector3(transform.localPosition.x + transform.GetComponent<UIPanel>().width * 2f, 0f, -1f);
			StartCoroutine(SlideCatOnMapEnded(newVect, 0.1f));
		}
	}

	private IEnumerator SlideCatOnMapEnded(Vector3 vect, float time)
	{
		yield return new WaitForSeconds(time);
		
		TweenPosition.Begin(gameObject, 1.25f, vect);
	}
	
	public void OpenAgain(bool isLandScape, float time = 2.05f, bool isSlideOnly = false)
	{
		indexStepOfCoef = TutorialController.GetCurrentStepOfScenario();
		this.isLandScape = isLandScape;
		this.isSlideOnly = isSlideOnly;
		
		if (!isEndedTutorial)
		{
			if (!isSlideOnly)
			{
				// Child 0 stays hidden until OpenAgainEnded has moved the cat to its closed
				// position, which then shows it again.
				gameObject.gameObject.transform.GetChild(0).gameObject.SetActive(false);
			}

			StartCoroutine(OpenAgainEnded(time));
		}
		// The flag is set after the coroutine is started, so the last step still animates. Its
		// coroutine, running after the delay, sees the flag and re-enables the settings button,
		// and later calls start nothing.
		if (indexStepOfCoef == listOfCoeffs[indexCoef].Count - 1) {
			isEndedTutorial = true;
		}
	}

	private IEnumerator OpenAgainEnded(float time = 2.1f)
	{
		yield return new WaitForSeconds(time);
		
		catSize = transform.GetComponent<Renderer>().bounds.size;
		Vector3 panelEndPos = isLandScape ? LevelScene.instance.GetLevelUI().LandscapeLevelAnimator.PanelFinalPosition : LevelScene.instance.GetLevelUI().PortraitLevelAnimator.PanelFinalPosition;
		// windowPosX subtracts half a cell from, and windowPosY adds half a cell to, the absolute
		// final coordinates; windowCenterY then subtracts half the panel height.
		float windowPosX = System.Math.Abs(panelEndPos.x) - PlayPanel.CELL_WIDTH / 2;
		float windowPosY = System.Math.Abs(panelEndPos.y) + PlayPanel.CELL_HEIGHT / 2;
		float windowCenterY = windowPosY - PlayPanel.instance.height / 2f;
		// Unless sliding only, the cat starts two panel widths left of windowPosX; a slide keeps
		// the current x.
		catXClosed = (!isSlideOnly) ? windowPosX - PlayPanel.instance.width * 2 : transform.localPosition.x;
		
		if (indexCoef == 2 && indexStepOfCoef == 0 && isLandScape)
		{
			// Scenario index 2, step 0 in landscape offsets from the panel edge directly rather
			// than from catXClosed, and sets the text bubble to y 59.
			catXOpened = System.Math.Abs(panelEndPos.x) - PlayPanel.CELL_WIDTH / 2 - catSize.x + PlayPanel.CELL_HEIGHT * listOfCoeffs[indexCoef][indexStepOfCoef].CoefX[0];
            textBubble.transform.localPosition = new Vector3(textBubble.transform.localPosition.x, 59, textBubble.transform.localPosition.z);
		}
		else
		{
			if (indexCoef == 7 && indexStepOfCoef == 0)
			{
				catXOpened = System.Math.Abs(panelEndPos.x) - PlayPanel.CELL_WIDTH / 2 - catSize.x + PlayPanel.CELL_HEIGHT * (isLandScape ? listOfCoeffs[indexCoef][indexStepOfCoef].CoefX[0] : listOfCoeffs[indexCoef][indexStepOfCoef].CoefX[1]);
                // In portrait the bubble for this step is moved to y -260 instead of 59.
                textBubble.transform.localPosition = new Vector3(textBubble.transform.localPosition.x, isLandScape ? 59 : -260, textBubble.transform.localPosition.z);
				
			} else
			{
				// Example: panel final x -300, cell width 100 and panel width 900 give windowPosX
				// 250 and catXClosed -1550. Because catXClosed is negative, the first terms reduce
				// to -300 - 50, so catXOpened is -350 - catSize.x plus the cell height times the
				// orientation's x coefficient.
				catXOpened = catXClosed + (System.Math.Abs(catXClosed) - System.Math.Abs(panelEndPos.x) - PlayPanel.CELL_WIDTH / 2) - catSize.x + PlayPanel.CELL_HEIGHT * (isLandScape ? listOfCoeffs[indexCoef][indexStepOfCoef].CoefX[0] : listOfCoeffs[indexCoef][indexStepOfCoef].CoefX[1]);
                textBubble.transform.localPosition = new Vector3(textBubble.transform.localPosition.x, 59, textBubble.transform.localPosition.z);
			}
		}
		// Y coefficients are also scaled by CELL_HEIGHT, offset by half a cell from the window
		// centre.
		windowY = windowCenterY + PlayPanel.CELL_HEIGHT * 0.5f + PlayPanel.CELL_HEIGHT * (isLandScape ? listOfCoeffs[indexCoef][indexStepOfCoef].CoefY[0] : listOfCoeffs[indexCoef][indexStepOfCoef].CoefY[1]);
		windowZ = transform.localPosition.z;
		 
		// Scenario index 7 always starts at windowY, even for slide-only calls that otherwise keep
		// the current y.
		if (indexCoef == 7)
		{
			transform.localPosition = new Vector3(catXClosed, windowY, windowZ);
		}
		else
		{
			transform.localPosition = new Vector3(catXClosed, (!isSlideOnly) ? windowY : transform.localPosition.y, windowZ);
		}
		
		if (gameObject != null)
		{
			gameObject.transform.GetChild(0).gameObject.SetActive(true);
		}
		// The cat tweens from the closed x to the opened x over 0.6 s at the same y and z.
		TweenPosition.Begin(gameObject, 0.6f, new Vector3(catXOpened, windowY, windowZ));
		
		if (isEndedTutorial)
		{
			LevelScene.instance.GetLevelUI().GetSettingsButton().GetComponent<BoxCollider>().enabled = true;
		}
	}

	public override void Open (EventDelegate completeDelegate)
	{
		// Scenario numbers map to listOfCoeffs with a one-based offset.
		indexCoef = TutorialController.GetCurrentScenario() - 1;
		indexStepOfCoef = TutorialController.GetCurrentStepOfScenario();
		isLandScape = Screen.orientation != ScreenOrientation.Portrait && Screen.orientation != ScreenOrientation.PortraitUpsideDown;
	}
	
	IEnumerator Hide()
	{
		MovieClipBehaviour mv = gameObject.GetComponent<MovieClipBehaviour>();
		Color col = mv.colorTransform;
		// Lowers alpha by 0.01 per frame until it is at most 0.1 (about 90 frames from full
		// opacity), then applies one further step.
		while (col.a > 0.1f)
		{
			col.a -= 0.01f;
			mv.colorTransform = col;
			yield return null;
		}

		col.a -= 0.01f;
		mv.colorTransform = col;
		yield return null;
	}

	public override void Close (EventDelegate completeDelegate)
	{
		// Prepares the tween to drop the panel from its current position to minus the UI root's
		// active height on the same x and z, within dropWindowDuration, calling completeDelegate
		// when it finishes.
		tweenPosition.ignoreTimeScale = false;
		tweenPosition.onFinished.Add(completeDelegate);
		float x = transform.localPosition.x;
		
		float heightLimit = GameObject.FindGameObjectWithTag("MainUI").GetComponent<UIRoot>().activeHeight;
		float y = -heightLimit;
		float z = transform.localPosition.z;
		
		tweenPosition.from = transform.localPosition;
		tweenPosition.to = new Vector3(x, y, z);
		tweenPosition.duration = dropWindowDuration;
	}
}

/// <summary>
/// Holds one step's cell multipliers: element 0 is used in landscape and element 1 in portrait.
/// </summary>
public class CoefCatTutorial
{
    public CoefCatTutorial(float x, float y, float x2, float y2)
    {
        CoefX = new float[2];
        CoefY = new float[2];

        CoefX[0] = x;
        CoefY[0] = y;

        CoefX[1] = x2;
        CoefY[1] = y2;
    }


    public float[] CoefX { get; set; }
    public float[] CoefY { get; set; }
}
