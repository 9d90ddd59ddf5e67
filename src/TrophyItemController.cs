/*
 * One statue in the trophy gallery: Load keeps the statue id, then attaches the statue's shadow,
 * its background and each fragment the player owns as paused clips under this object.
 */
using UnityEngine;

public class TrophyItemController : MonoBehaviour {

	public int statueID { get; private set; }

	public void Load (GameObject statue, int statueID)
	{
		this.statueID = statueID;
		// The id is stored before this check, so an item with no statue object still reports its
		// statueID.
		if (statue == null)
			return;
		MovieClipController mc = statue.GetComponent<MovieClipController> ();
		
		// shadow
		MovieClip shadow = mc.GetMovieClip ("shadow", 0, "UI");
		shadow.transform.parent = this.transform;
		shadow.transform.localScale = new Vector3 (1f, 1f, 1f);
		// Shadow and background sit at z -1 and fragments at z -2, all at the same position, so
		// the parts overlap as one figure.
		shadow.transform.localPosition = new Vector3 (-100, 300, -1);
		shadow.Pause ();
		
		// background
		MovieClip background = mc.GetMovieClip ("background", 0, "UI");
		background.transform.parent = this.transform;
		background.transform.localScale = new Vector3 (1f, 1f, 1f);
		background.transform.localPosition = new Vector3 (-100, 300, -1);
		background.Pause ();
		
		// fragments
		StatueItemStruct statue1 = UserData.instance.statues.GetStatueByID (statueID);
		if (statue1 != null)
		{
			int[] arr = new int[statue1.fragments.Keys.Count];
			statue1.fragments.Keys.CopyTo (arr, 0);
			// Sorting the owned fragment ids makes the parts attach in ascending id order,
			// whatever order the dictionary keeps.
			System.Array.Sort (arr);
			
			foreach (var current in arr)
			{
				StatueFragmentLibItem fragment1 = LibraryList.instance.statueFragments.GetItem (current);
				// Each fragment's clip is named from its number: for example, num 4 gives part4.
				MovieClip mcFragment = mc.GetMovieClip ("part" + fragment1.num, 0, "UI");
				mcFragment.transform.parent = this.transform;
				mcFragment.transform.localScale = new Vector3 (1f, 1f, 1f);
				mcFragment.transform.localPosition = new Vector3 (-100, 300, -2);
				mcFragment.Pause ();
			}
		}
	}
}
