/*
 * Diary window that, in Start, adds one item per zone from the library list to a grid, fills each
 * item with its zone data, wires the close button and opens.
 */
using UnityEngine;

public class DiaryWindowController : WindowController {

	[SerializeField]
	private GameObject closeBtn;
	[SerializeField]
	private GameObject itemPrefab;
	[SerializeField]
	private UIGrid grid;

	protected override void Start ()
	{
		base.Start ();

		UIEventListener.Get(closeBtn).onPress += OnCloseClick;

		// Items are built before Open, so the grid already holds every zone item when the window
		// opens.
		LoadItems ();
		Open (true);
	}

	private void LoadItems()
	{
		// Zones come in id order.
		foreach (ZoneLibItem zoneLibItem in LibraryList.instance.zones.items)
		{			
			// AddChild instantiates the prefab under the grid. The prefab must carry a
			// DiaryWindowItemController, or GetComponent returns null and Load fails.
			DiaryWindowItemController item = NGUITools.AddChild(grid.gameObject, itemPrefab).GetComponent<DiaryWindowItemController> ();
			
			item.Load (zoneLibItem);
		}
	}

	private void OnCloseClick(GameObject btn, bool isPressed)
	{
		if(isPressed)
		{
			Close (false);
		}
	}
}
