/*
 * One grid row in the boost purchase popup: the boost's library icon and the count it grants.
 */
using UnityEngine;

public class WindowBoostBuyItem : MonoBehaviour 
{
	[SerializeField]
	private UISprite icon;
	
	[SerializeField]
	private UILabel label;

	private void Start()
	{
	}

	public void Load(BoostDropItem boost)
	{
		icon.spriteName = BoostLibrary.instance.GetItem(boost.libItem).GetSpriteName();
		label.text = boost.count.ToString();
	}
}
