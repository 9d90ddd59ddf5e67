/*
 * Trophy gallery screen. For each unlocked statue bundle, it loads the statue art, locally when
 * present or else by downloading its bundle, and adds a TrophyItemController to a grid. A counter
 * of statues still to place lets the last one to arrive lay out the grid, centre it and fill the
 * title and zone labels. After that, every finished centring updates the labels and the stored id
 * used by the info button. The arrow buttons scroll the view, and downloaded bundles are unloaded
 * in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrophyUI : MonoBehaviour {
	
	[SerializeField]
	private GameObject settingsBtn;
	[SerializeField]
	private GameObject mapBtn;
	[SerializeField]
	private GameObject infoBtn;
	[SerializeField]
	private GameObject leftBtn;
	[SerializeField]
	private GameObject rightBtn;
	[SerializeField]
	private GameObject itemPrefab;
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private UICenterOnChild centeredObject;
	[SerializeField]
	private UIScrollView scrollView;
	[SerializeField]
	private UILabel infoTitle;
	[SerializeField]
	private UILabel infoZone;

	/// <summary>
	/// Statues not yet placed: LoadStatues sets it and InitStatue counts it down.
	/// </summary>
	private int statuesForLoad;
	/// <summary>
	/// Statue id of the centred item, kept for the info button.
	/// </summary>
	private int currentSatueID;
	private List<string> bundleURLs = new List<string>();
	
	private void Start ()
	{
		UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;
		UIEventListener.Get(mapBtn).onClick += OnMapClick;
		UIEventListener.Get(infoBtn).onClick += OnInfoClick;
		UIEventListener.Get(leftBtn).onClick += OnLeftClick;
		UIEventListener.Get(rightBtn).onClick += OnRightClick;
		
		GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;
		UpdateOrientation(Screen.orientation);
		
		LoadStatues();
		
		// Hooked after LoadStatues has queued every statue, so each later finished centring
		// refreshes the labels.
		centeredObject.onFinished += UpdateInfo;
		
		GlobalSceneManager.instance.HideSplash();
	}
	
	private void OnDestroy()
	{
		GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
		
		if (bundleURLs.Count > 0)
		{
			foreach (var bundleURL in bundleURLs)
			{
				DLCManager.UnloadAssetBundle (bundleURL, 0, true);
			}
		}
	}
	
	private void UpdateOrientation(ScreenOrientation newOrientation)
	{
		Resize();
	}
	
	private void Resize()
	{
		
	}
	
	private void LoadStatues()
	{
		statuesForLoad = DLCManager.GetLastLoadedDLC();
		
		// The bound is copied into i because synchronous InitStatue calls lower statuesForLoad
		// during the loop: with 3 local statues, the loop still runs j = 1, 2, 3 while the counter
		// falls to 0. With 0, no item is made and the layout step does not run.
		for (int i = statuesForLoad, j = 1; j <= i; j++)
		{
			BundleLibItem currentStatue = LibraryList.instance.bundles.GetItemByOrder(j);
			
			// Local path from the bundle's statue id: for example, 2 gives
			// Statues/statue_2/statue.
			GameObject currentStatueResources = (GameObject)Resources.Load ("Statues/statue_" + currentStatue.statue +  "/statue", typeof(GameObject));
			
			if (currentStatueResources != null)
			{
				InitStatue (currentStatueResources, currentStatue);
			}
			else
			{
				bundleURLs.Add(currentStatue.url);
				// InitStatue is passed as the download callback, so local and downloaded statues
				// go through the same path.
				StartCoroutine (DownloadBundle (currentStatue.url, "statue", currentStatue, InitStatue));
			}
		}
	}
	
	private IEnumerator DownloadBundle(string url, string name, BundleLibItem libItem, System.Action<UnityEngine.Object, BundleLibItem> callback)
	{
		yield return StartCoroutine(DLCManager.DownloadAssetBundle (url, 0, name, libItem, callback));
		AssetBundle bundle = DLCManager.GetAssetBundle (url, 0);
	}
	
	private void InitStatue(UnityEngine.Object statue, BundleLibItem bundle)
	{
		statuesForLoad--;
		GameObject newItem = Instantiate (itemPrefab);
		newItem.transform.parent = grid.transform;
		newItem.transform.localScale = Vector3.one;
		newItem.transform.localPosition = Vector3.zero;
		
		TrophyItemController newCtrl = newItem.GetComponent <TrophyItemController> ();
		newCtrl.Load ((GameObject)statue, bundle.statue);
		
		// Only the last statue to arrive lays out the grid. For example, with 3 statues, two local
		// and one downloaded, the counter goes 3, 2, 1 during the loop and reaches 0 in the
		// download callback.
		if (statuesForLoad == 0)
		{
			grid.Reposition ();
			centeredObject.Recenter ();
			UpdateInfo ();
		}
	}
	
	private void UpdateInfo()
	{
		// Reads whichever grid item the centring component currently holds; that item must carry a
		// TrophyItemController.
		GameObject currentStatueTransform = centeredObject.centeredObject;
		TrophyItemController currentController = currentStatueTransform.GetComponent <TrophyItemController> ();
		
		StatueLibItem currentStatue = LibraryList.instance.statues.GetItem (currentController.statueID);
		
		// The statue title holds the title and the zone separated by '|': for example, A|B gives
		// title A and zone B. A title without '|' makes index 1 throw.
		string title = currentStatue.title.Split ('|')[0];
		string zone = currentStatue.title.Split ('|')[1];
		
		infoTitle.text = title;
		infoZone.text = zone;
		
		currentSatueID = currentController.statueID;
	}

	private void OnSettingsClick (GameObject btn)
	{
		WindowsManager.instance.ShowSettings ();
	}

	private void OnMapClick (GameObject btn)
	{
		GlobalSceneManager.instance.ShowMap ();
	}

	private void OnInfoClick (GameObject btn)
	{
		WindowsManager.instance.ShowTrophyInfo (currentSatueID);
	}

	private void OnLeftClick (GameObject btn)
	{
		// The left and right buttons scroll by the same 0.6 step in opposite directions.
		scrollView.Scroll (-0.6f);
	}

	private void OnRightClick (GameObject btn)
	{
		scrollView.Scroll (0.6f);
	}
}
