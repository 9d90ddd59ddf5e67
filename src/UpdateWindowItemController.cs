/*
 * One row of an update list for a downloadable bundle. Load stores the bundle and a callback,
 * shows the title and the total level count of the bundle's map, and reports each toggle change as
 * (checked, order). After ShowProgress swaps the labels and toggle for a progress bar, SetProgress
 * sets a target that Update approaches in steps of 0.05 per frame. Reaching 1 hides the bar and
 * clears isActive.
 */
using UnityEngine;

public class UpdateWindowItemController : MonoBehaviour {

	[SerializeField] UILabel titleLabel;
	[SerializeField] UILabel levelsLabel;
	[SerializeField] UILabel sizeLabel;
	[SerializeField] UIToggle toggle;
	[SerializeField] UISlider progress;

	public int order { get; private set; }

	public bool isActive { get; private set; }

	public BundleLibItem bundleData { get; private set; }

	private float progressValue = 0f;
	private System.Action<bool, int> callback;

	void Start()
	{
		progress.onChange.Add(new EventDelegate(this, "OnProgressChange"));
		progress.gameObject.SetActive(false);
	}

	void Update()
	{
		// For example, a target of 0.3 from 0 is reached after six frames. The bar only ever moves
		// forward here.
		if (progress.gameObject.activeSelf && progress.value < progressValue) {
			progress.value += 0.05f;
		}
	}

	public void Load(BundleLibItem bundleData, System.Action<bool, int> callback)
	{
		this.callback = callback;
		this.bundleData = bundleData;
		order = bundleData.order;
		titleLabel.text = bundleData.title;
		UpdateLevelsLabel(LibraryList.instance.maps.GetItem(bundleData.map));
		sizeLabel.text = "Размер: хз";

			EventDelegate.Add(toggle.onChange, OnToggleChange);
			isActive = true;
	}

	private void UpdateLevelsLabel(MapLibItem map)
	{
		int num = 0;
		// Sums the levels over every zone of the map, e.g. zones with 10 and 15 levels show "+25".
		foreach (int zoneId in map.zones) {
			ZoneLibItem zone = LibraryList.instance.zones.GetItem(zoneId);
			num += zone.levels.Count;
		}
		levelsLabel.text = "+" + num + " уровней";
	}

	void OnToggleChange()
	{
		if (callback != null) {
			callback(toggle.value, order);
		}
	}

	public void Check()
	{
		toggle.value = true;
	}

	public void Uncheck()
	{
		toggle.value = false;
	}

	public bool isChecked
	{
		get {
			return toggle.value;
		}
	}

	void OnProgressChange()
	{
		if (progress.value == 1f) {
			progress.gameObject.SetActive(false);
			isActive = false;
		}
	}

	public void ShowProgress()
	{
		levelsLabel.gameObject.SetActive(false);
		sizeLabel.gameObject.SetActive(false);
		toggle.gameObject.SetActive(false);

		progress.gameObject.SetActive(true);

		progress.value = 0f;
		progressValue = progress.value;
	}

	public void SetProgress(float value)
	{
		progressValue = value;
	}
}
