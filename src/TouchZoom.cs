using UnityEngine;

public class TouchZoom : MonoBehaviour
{
    #region Variables

	public static bool zoomPhase = false;

	public static bool touchAvailable = false;
  
	public static float scaleFactor = 1;
    public tk2dCamera selectedCamera;

	public static float minScale;

	[Range(0, 5)]
	public float maxScale = 2;

	public bool initOnStart = false;

	public static bool firstZoom = false;

	public float tk2dCamSpeed = 0.005f;
	public float editZoomAfter = 2; //2sec

    #endregion Variables
	public static float tempZoomFactor;

    #region Methods

    private void Start()
    {
		// Pinch can never zoom out below the camera's starting zoom. The value is static, so it is
		// shared by every TouchZoom.
		minScale = selectedCamera.ZoomFactor;
		tempZoomFactor = minScale;
    }

	private void OnEnable()
	{
		// Pinch input stays off until initOnStart is set, or until something else sets the static
		// touchAvailable.
		touchAvailable = initOnStart;
	}

    private void Update()
    {
        #region Pinch Check

		if (touchAvailable)
		{
			// Pinch works only on screens smaller than 1024x768 in landscape or 768x1024 in
			// portrait. On larger screens tempZoomFactor is not changed here.
			if (( (Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeRight || Screen.orientation == ScreenOrientation.LandscapeLeft) && (Screen.currentResolution.height < 768 || Screen.currentResolution.width < 1024) )  || ( (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown) &&  (Screen.currentResolution.height < 1024 || Screen.currentResolution.width < 768) ) )
			{
				if (Input.touchCount == 2)
				{
					// Store both touches.
					zoomPhase = true;
			        Touch touchZero = Input.GetTouch(0);
			        Touch touchOne = Input.GetTouch(1);
			 
			        // Find the position in the previous frame of each touch.
			        Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
			        Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
			 
			        // Find the magnitude of the vector (the distance) between the touches in each frame.
			        float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
			        float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
			 
			        // Find the difference in the distances between each frame.
			        float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
			
			        // Change the zoom factor based on the change in distance between the touches.
					tempZoomFactor -= (deltaMagnitudeDiff * tk2dCamSpeed);
				
					// Clamp between bounds.
			        tempZoomFactor = Mathf.Clamp(tempZoomFactor, minScale, maxScale);
				}
				else
					zoomPhase = false;
			}
		}
		
		#endregion
		// The camera eases toward the target only while TouchMove.ortographSizeReset is true.
		if (tempZoomFactor != selectedCamera.ZoomFactor && TouchMove.ortographSizeReset)
		{
			// This guards against division by zero. scaleFactor is the current zoom over the
			// target, e.g. 1.5 / 2 = 0.75.
			if (tempZoomFactor != 0)
				scaleFactor = selectedCamera.ZoomFactor / tempZoomFactor;
			// At 60 fps t is about 0.17, so each frame covers roughly a sixth of the remaining
			// gap.
			selectedCamera.ZoomFactor = Mathf.Lerp(selectedCamera.ZoomFactor, tempZoomFactor, Time.deltaTime * 10);

		}
    }
    #endregion Methods
}
