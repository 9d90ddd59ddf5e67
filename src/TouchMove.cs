/*
 * Pans a tk2d camera horizontally with one-finger drags, keeps its x inside limits, and detects a
 * double tap to snap the camera back to its start x and its zoom back to the default. State is
 * held in statics shared with TouchZoom. Start records the camera's starting position and zoom.
 * ResetCam and ZoomOut clear ortographSizeReset to request a zoom reset, and Update then returns
 * the zoom to the default, either snapping or easing depending on lerpZoom, before setting the
 * flag again.
 */
using UnityEngine;

public class TouchMove : MonoBehaviour {
	public static bool movePhase = false;
	public static bool touchAvailable = false;
	public static GameObject CamGO;
	public static tk2dCamera tk2dCam;
	private Vector3 defaultCamPos;
	private static float timeBetweenDoubleTap = 0f;
	private static float timePrevTap = 0f;
	private static float timeCurrentTap = 0f;
	private static bool firstTapDone = false;
	/// <summary>
	/// Maximum number of seconds between two taps for them to count as a double tap.
	/// </summary>
	private const float doubleTapSpeedReg = 0.25f; 
	public float moveSpeed = 1f;
	public static Vector3 startPos = Vector3.zero;
	public static float defaultCamSize;
	public float smoothCamSize = 20f;
	public static bool ortographSizeReset = true;
	private Vector3 limCamPos;
	public bool lerpZoom = true;

	public bool debugMode = true;

	void OnEnable(){
		touchAvailable = true;
	}

	// Use this for initialization
	void Start ()
	{
		CamGO = GameObject.Find ("tk2dCamera");
		tk2dCam = CamGO.GetComponent<tk2dCamera>();
		defaultCamSize = tk2dCam.ZoomFactor;
		startPos = CamGO.transform.position;
	}
 
	Vector3 touchVelocity = Vector3.zero;
 
	// Update is called once per frame
	void Update ()
	{
		if (touchAvailable)
		{
			//Move
			if (Input.touchCount == 1)				
				if (Input.GetTouch(0).phase == TouchPhase.Moved)
					if (!TouchZoom.zoomPhase)
					{
						movePhase = true;
						Vector2 t = Input.GetTouch(0).deltaPosition;
						// Dragging left moves this object right; the step grows with the zoom
						// factor, the frame time and moveSpeed.
						transform.Translate(-t.x * Time.deltaTime* tk2dCam.ZoomFactor * moveSpeed,0,0);
					}
			if (Input.touchCount == 1)				
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
					movePhase = false;

			//Move cam to middle position
			if (Input.touchCount == 1)				
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
					ResetCam();
		}

		//-------------------------------------
		//Move limits
		float minX = tk2dCam.resolution.x;
		// Example: startPos.x 960 and resolution.x 640 give minX 640 and maxX 960 + 320 = 1280.
		float maxX = (startPos.x) + Mathf.Abs((startPos.x) - (tk2dCam.resolution.x)); 
		limCamPos = CamGO.transform.position;
		limCamPos.x = Mathf.Clamp(CamGO.transform.position.x, minX, maxX);
		CamGO.transform.position = limCamPos;

		if (!ortographSizeReset)
			if (tk2dCam.ZoomFactor != defaultCamSize)
			{
				if (!lerpZoom)
				{
					tk2dCam.ZoomFactor = defaultCamSize;
					TouchZoom.tempZoomFactor = tk2dCam.ZoomFactor;
					ortographSizeReset = true;
				}else
				{
					tk2dCam.ZoomFactor = (Mathf.Lerp(tk2dCam.ZoomFactor, defaultCamSize, Time.deltaTime * smoothCamSize));
					// Any zoom under default + 0.085, including one below the default, ends the
					// easing on that frame and snaps to the default.
					if (tk2dCam.ZoomFactor < defaultCamSize + 0.085f)
					{
						tk2dCam.ZoomFactor = defaultCamSize;
						TouchZoom.tempZoomFactor = tk2dCam.ZoomFactor;
						ortographSizeReset = true;
					}
				}
			}
	}

	public static void ResetCam()
	{
		// firstTapDone flips on each call, so successive calls fill timePrevTap and timeCurrentTap
		// in turn, and each pair is compared with Abs. Example: taps at 10.0, 10.2 and 10.3 give
		// intervals of 0.2 and then 0.1, both under 0.25. The very first call leaves
		// timeCurrentTap at 0, so it cannot trigger a reset.
		if (!firstTapDone)
			timePrevTap = Time.time;
		else
			timeCurrentTap = Time.time;

		if (timePrevTap != 0 && timeCurrentTap != 0)
		{
			timeBetweenDoubleTap = timeCurrentTap - timePrevTap;
			timeBetweenDoubleTap = Mathf.Abs(timeBetweenDoubleTap);
			if (timeBetweenDoubleTap < doubleTapSpeedReg)
				if (tk2dCam.ZoomFactor != defaultCamSize)
				{
					Debug.Log("Return to default scale");
					ResetCamPos();
					TouchZoom.tempZoomFactor = tk2dCam.ZoomFactor;
					ortographSizeReset = false;
				}
		}
		firstTapDone = !firstTapDone;
	}

	public static void ZoomOut()
	{
		if (tk2dCam.ZoomFactor != defaultCamSize)
		{
			Debug.Log("Return to default scale");
			ResetCamPos();
			TouchZoom.tempZoomFactor = tk2dCam.ZoomFactor;
			ortographSizeReset = false;
		}
	}



	private static void ResetCamPos()
	{
		Vector3 tempPos = CamGO.transform.position;
		tempPos.x = startPos.x;
		CamGO.transform.position = tempPos;
	}

	/// <summary>
	/// Debug overlay showing the default zoom, the current zoom and the last tap interval.
	/// </summary>
	void OnGUI()
	{
		if (debugMode)
		{
			GUI.TextArea(new Rect(100, 200, 50,50), defaultCamSize.ToString());
			GUI.TextArea(new Rect(200, 200, 50,50), tk2dCam.ZoomFactor.ToString());
			GUI.TextArea(new Rect(300, 200, 50,50), timeBetweenDoubleTap.ToString());
		}
	}
}
