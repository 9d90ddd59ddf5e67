/*
 * Window that shows the statue a newly found fragment belongs to, with its shadow, its background
 * and that fragment's part. Load takes the statue art from local resources or, when none is found,
 * downloads the statue's asset bundle and draws it when the download calls back. Downloaded bundle
 * URLs are kept so OnDestroy can unload them. The callback passed to Load runs once the window has
 * closed, whichever button closed it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class NewTrophyWindowController : WindowController {
	
	[SerializeField]
	private GameObject closeBtn;
	[SerializeField]
	private GameObject trophyBtn;
	[SerializeField]
	private GameObject playBtn;
	
	[SerializeField]
	private GameObject place;
	[SerializeField]
	private UILabel description;
	
	/// <summary>
	/// Set by Load and invoked from OnClosed; it may stay null.
	/// </summary>
	private Action callback;
	/// <summary>
	/// URLs of bundles this window started downloading; OnDestroy unloads each one.
	/// </summary>
	private List<string> bundleURLs = new List<string>();
	
	protected override void Start()
	{
		base.Start ();
		
		UIEventListener.Get(closeBtn).onPress += OnCloseClick;
		UIEventListener.Get(trophyBtn).onPress += OnTrophyClick;
		UIEventListener.Get(playBtn).onPress += OnPlayClick;
		
		Open(true);
	}

	public void Load(int fragmentID, Action callback)
	{
		this.callback = callback;
		
		StatueItemStruct currentStatue = UserData.instance.statues.GetStatueByFragmentIDUserData (fragmentID);
		
		
		// Local path built from the statue id: for example, id 3 gives Statues/statue_3/statue. A
		// null result sends Load down the download branch.
		GameObject currentStatueResources = (GameObject)Resources.Load ("Statues/statue_" + currentStatue.id +  "/statue", typeof(GameObject));
		
		if (currentStatueResources != null)
		{
			InitStatue (currentStatueResources, fragmentID);
		}
		else
		{
			BundleLibItem statueLibItem = LibraryList.instance.bundles.GetItemByStatue (currentStatue.id);
			// Recorded so OnDestroy can unload this bundle.
			bundleURLs.Add(statueLibItem.url);
			// The delegate captures fragmentID and receives the loaded object; it does not use the
			// bundle item argument.
			StartCoroutine (DownloadBundle (statueLibItem.url, "statue", statueLibItem, delegate(UnityEngine.Object go, BundleLibItem bundleLib)
			{
				InitStatue (go, fragmentID);
			}));
		}
	}
	
	private IEnumerator DownloadBundle(string url, string name, BundleLibItem libItem, System.Action<UnityEngine.Object, BundleLibItem> callback)
	{
		yield return StartCoroutine(DLCManager.DownloadAssetBundle (url, 0, name, libItem, callback));
		AssetBundle bundle = DLCManager.GetAssetBundle (url, 0);
	}
	
	protected override void OnDestroy()
	{
		if (bundleURLs.Count > 0)
		{
			foreach (var bundleURL in bundleURLs)
			{
				DLCManager.UnloadAssetBundle (bundleURL, 0, true);
			}
		}
	}

	private void InitStatue(UnityEngine.Object statue, int fragmentID)
	{
		// The statue object must carry a MovieClipController; each part is a clip fetched from it
		// by name.
		MovieClipController mc = ((GameObject)statue).GetComponent<MovieClipController> ();
		
		// shadow
		MovieClip shadow = mc.GetMovieClip ("shadow", 1, "Windows");
		shadow.transform.parent = place.transform;
		// Shadow, background and fragment share the same 0.6 scale and position under place, so
		// the parts line up as one statue.
		shadow.transform.localScale = new Vector3 (0.6f, 0.6f, 1);
		shadow.transform.localPosition = new Vector3 (-100, 340, 1);
		shadow.Stop ();
		
		// background
		MovieClip background = mc.GetMovieClip ("background", 1, "Windows");
		background.transform.parent = place.transform;
		background.transform.localScale = new Vector3 (0.6f, 0.6f, 1);
		background.transform.localPosition = new Vector3 (-100, 340, 1);
		background.Stop ();
		
		StatueItemStruct statue1 = UserData.instance.statues.GetStatueByFragmentIDUserData (fragmentID);
		if (statue1 != null)
		{
			StatueFragmentLibItem fragment1 = LibraryList.instance.statueFragments.GetItem (fragmentID);
			// The clip name comes from the fragment's number: for example, num 2 gives part2.
			MovieClip mcFragment = mc.GetMovieClip ("part" + fragment1.num, 1, "Windows");
			mcFragment.transform.parent = place.transform;
			mcFragment.transform.localScale = new Vector3 (0.6f, 0.6f, 1);
			// The fragment uses z -1, against z 1 for the shadow and background, which puts it on
			// a separate depth from them.
			mcFragment.transform.localPosition = new Vector3 (-100, 340, -1);
			mcFragment.Stop ();
		}
		
	}
	
	private void OnCloseClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close (false);
		}
	}
	
	private void OnTrophyClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close (false);
			GlobalSceneManager.instance.ShowTrophy ();
		}
	}
	
	private void OnPlayClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close (false);
		}
	}
	
	protected override void OnClosed()
	{
		// The base close handling runs first, then the caller's callback.
		base.OnClosed ();
		
		if (callback != null)
		{
			callback();
		}
	}
}
