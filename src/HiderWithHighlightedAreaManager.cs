/*
 * Shows one overlay with a highlighted opening at a screen point and restricts input while it is
 * up. A lazily created single instance keeps the overlay's controller. Show either moves the
 * opening of the existing overlay, or saves the current input settings, locks the Tutorial layer,
 * turns off touch zoom and move, and instantiates the prefab under the main UI panel. Remove
 * destroys the overlay and writes the saved input settings back. HideOnAWhile and ShowAfterHide
 * only toggle the overlay's visibility.
 */
using UnityEngine;

public class HiderWithHighlightedAreaManager
{
	const string PREFAB_RESOURCES_PATH = "HiderWithHighlightedArea";

	static HiderWithHighlightedAreaManager _instance;

	/// <summary>
	/// The constructor is private, so this getter is the only way to get the manager, and it
	/// creates the manager on first use.
	/// </summary>
	public static HiderWithHighlightedAreaManager Instance 
	{ 
		get
		{
			if (_instance == null)
			{
				_instance = new HiderWithHighlightedAreaManager();
			}
			
			return _instance; 
		}
	}
	
	public bool IsActive { get; private set; }
	public bool IsLock { get; set; }

    HiderWithHighlightedAreaController _currentController;
    InputRestrictions _inputRestrinctionsSave;
    
    HiderWithHighlightedAreaManager()
    {
        _inputRestrinctionsSave = new InputRestrictions();
        Debug.Log("Hider manager has created.");
    }

    public void Show(Vector3 tk2dWorldPosition)
    {
        // The world position is converted to screen pixels through the main camera's ScreenCamera
        // before the call is passed on.
        Vector2 tk2dCameraPosition = GlobalSceneManager.instance.mainCamera.ScreenCamera.WorldToScreenPoint(tk2dWorldPosition);
        Show(tk2dCameraPosition);
    }
    
    public void Show(Vector2 screenPosition)
    {
        Show(screenPosition.x, screenPosition.y);
    }
    
    public void Show(float screenX, float screenY) 
	{ 
        Debug.Log(string.Format("Trying to highlight position ({0},{1})", screenX, screenY));

		// While an overlay exists, a repeat call only moves its opening and leaves the input lock
		// and the saved settings as they are.
		if (IsActive) 
		{ 
            _currentController.SetMaskPosition(screenX, screenY);
			return; 
		}

		// Input is locked before the overlay is created, so if creation fails below, the saved
		// input state is restored here, since IsActive stays false and Remove will not restore it.
		SetInputRestrictions();

        HiderWithHighlightedAreaController newController = CreateHider();
        if (newController == null)
        {
            RemoveInputRestrictions();
            return;
        }

        newController.SetMaskPosition(screenX, screenY);
        _currentController = newController;

        IsActive = true; 
	}

    public void HideOnAWhile()
    { 
        if (IsActive && _currentController != null)
        {
           _currentController.gameObject.SetActive(false);
        } 
    }

    public void ShowAfterHide()
    {
        if (IsActive && _currentController != null)
        {
            _currentController.gameObject.SetActive(true);
        }
    }

	public void Remove()
	{
		if(!IsActive) 
		{
			return;   
		}

        // The controller sits on the first child of the instantiated prefab, so its parent is the
        // prefab root, and that root is what gets destroyed.
        GameObject.Destroy(_currentController.transform.parent.gameObject);
        _currentController = null;

        RemoveInputRestrictions();

        IsActive = false;
    }

    GameObject FindAttachmentPoint()
    {
        GameObject mainUi = GameObject.FindGameObjectWithTag("MainUI");
        if (mainUi == null)
        {
            Debug.LogWarning("Cant find MainUI game object!");
            return null;
        }

        Transform containerTrf = mainUi.transform.Find("Panel");
        if (containerTrf == null)
        {
            Debug.LogWarning("Cant find Main UI Panel game object!");
            return null;
        }

        return containerTrf.gameObject;
    }

    HiderWithHighlightedAreaController CreateHider()
    {
        GameObject hiderObject = InstantiateGameObject();
        if (hiderObject == null)
        {
            return null;
        }

        var hider = hiderObject.transform.GetChild(0).GetComponent<HiderWithHighlightedAreaController>();
        if (hider == null)
        {
            Debug.LogWarning("Cant find hider controller on the game object!");
            return null;
        }

        return hider;
    }

    GameObject InstantiateGameObject()
    {
        GameObject attachmentPoint = FindAttachmentPoint();
        if (attachmentPoint == null)
        {
            return null;
        }

        var prefab = PrefabHelper.InstantiatePrefab(PREFAB_RESOURCES_PATH, attachmentPoint, false);
        prefab.transform.position = Vector3.zero;
        return prefab;
    }

	public void SetInputRestrictions()
	{ 
		// The settings are saved first so that the stored values are the ones in force before the
		// lock.
		SaveInputRestrictions();

		WindowsManager.instance.LockForLayers(new string[] { "Tutorial" });
		TouchZoom.touchAvailable = false;
		TouchMove.touchAvailable = false;
	}

	public void RemoveInputRestrictions()
	{ 
        // Restores the values captured by SaveInputRestrictions and also clears IsLock.
        GlobalSceneManager.instance.nguiCamera.eventReceiverMask = _inputRestrinctionsSave.cameraLayerMask;
		TouchZoom.touchAvailable = _inputRestrinctionsSave.TouchZoomAvailable;
		TouchMove.touchAvailable = _inputRestrinctionsSave.TouchMoveAvailable;
		IsLock = false;
	}

	void SaveInputRestrictions()
	{ 
		_inputRestrinctionsSave.cameraLayerMask = GlobalSceneManager.instance.nguiCamera.eventReceiverMask; 
		_inputRestrinctionsSave.TouchMoveAvailable = TouchMove.touchAvailable;
		_inputRestrinctionsSave.TouchZoomAvailable = TouchZoom.touchAvailable;
	}
}
