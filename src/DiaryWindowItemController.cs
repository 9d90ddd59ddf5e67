/*
 * One diary row: Load writes the zone title into its label, and the play button opens the comics
 * scene whichever zone the row shows.
 */
using UnityEngine;

public class DiaryWindowItemController : MonoBehaviour {

	[SerializeField]
	private GameObject playBtn;
	[SerializeField]
	private UILabel titleLabel;

	private void Start ()
	{
		UIEventListener.Get(playBtn).onClick += OnPlayClick;
	}

	public void Load(ZoneLibItem data)
	{
		titleLabel.text = data.title;
	}

	private void OnPlayClick(GameObject btn)
	{
		GlobalSceneManager.instance.ShowComics ();
	}
}
