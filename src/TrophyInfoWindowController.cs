/*
 * Fills an info window for one statue. Load sets the title and description, then places a
 * half-scale preview taken from local resources when present, or downloaded from the statue's
 * bundle otherwise. Each downloaded bundle url is remembered so that OnDestroy can unload those
 * bundles when the window goes away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrophyInfoWindowController : WindowController {

	[SerializeField] GameObject closeBtn;
	[SerializeField] GameObject previewPlace;
	[SerializeField] UILabel title;
	[SerializeField] UILabel description;

	private List<string> bundleURLs = new List<string>();

	protected override void Start () {
		base.Start();

		UIEventListener.Get(closeBtn).onPress += OnCloseClick;

		Open();
	}

	public void Load(int statueID)
	{
		StatueLibItem statue = LibraryList.instance.statues.GetItem(statueID);
		// Only the text before the first '|' is shown, e.g. "Gold|Silver" gives "Gold".
		title.text = statue.title.Split(new char[]
		                                {
			'|'
		})[0];
		description.text = statue.description;

		BundleLibItem bundle = LibraryList.instance.bundles.GetItemByStatue(statueID);

		GameObject localPreview = (GameObject)Resources.Load("Statues/statue_" + statueID + "/preview", typeof(GameObject));
		if (localPreview != null) {
			InitPreview(localPreview, bundle);
		} else {
			// Recorded before the download starts, so OnDestroy unloads the bundle even if the
			// window closes mid-download.
			bundleURLs.Add(bundle.url);
			StartCoroutine(DownloadBundle(bundle.url, 
			                              "preview",
			                              bundle, 
			                              new System.Action<UnityEngine.Object, BundleLibItem>(InitPreview)));
		}
	}

	IEnumerator DownloadBundle(string url, string name, BundleLibItem libItem, System.Action<UnityEngine.Object, BundleLibItem> callback)
	{
		yield return StartCoroutine(DLCManager.DownloadAssetBundle(url, 0, name, libItem, callback));
		AssetBundle bundle = DLCManager.GetAssetBundle(url, 0);
	}

	protected override void OnDestroy()
	{
		if (bundleURLs.Count > 0) {
			foreach (string url in bundleURLs) {
				DLCManager.UnloadAssetBundle(url, 0, true);
			}
		}
	}

	private void InitPreview(UnityEngine.Object previewPrefab, BundleLibItem bundle)
	{
		GameObject preview = PrefabHelper.InstantiatePrefab((GameObject)previewPrefab, previewPlace, true);
		// The preview sits at half size on the origin of the preview anchor.
		preview.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
		preview.transform.localPosition = Vector3.zero;
	}

	private void OnCloseClick(GameObject btn, bool isPressed)
	{
		if (isPressed) {
			Close();
		}
	}
}
