/*
 * Shows one digit by naming its UISprite after the digit, prefixed "0" when colored and "1"
 * otherwise, so an uncolored 7 gives "17".
 */
using UnityEngine;



public class BitmapDigit : MonoBehaviour
{
	public static int WIDTH = 42;
	public int value = 42;
	public bool colored = true;

	public void Render ()
	{
		string spriteName = GetSpriteName ();
		GetComponent<UISprite> ().spriteName = spriteName;
	}
		
	private string GetSpriteName ()
	{
		string valueString = value.ToString() ;
		string colorIndex = (colored)? "0" : "1";  
		valueString = colorIndex + valueString;
		return valueString;
	}

}
