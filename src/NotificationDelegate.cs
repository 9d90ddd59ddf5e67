/*
 * Schedules local notifications when the app is paused or QuitGame is called, and cancels all of
 * them when the app resumes. A lives-restored notice is scheduled if enabled and lives are not
 * full. Three come-back reminders are scheduled with delays of 86400, 259200 and 604800 if
 * enabled. Message text is picked at random from '|'-separated localized variants.
 */
using UnityEngine;

public class NotificationDelegate : MonoBehaviour
{
	void  OnApplicationPause (bool pause)
	{
		if(pause)
		{
			LifeRestored ();
			ComeBack();
		}
		else
		{
			MobileNotification.CancelAll();
		}
	}
	
	public void QuitGame()
	{
		LifeRestored();
		ComeBack();	
	}
	
	private void LifeRestored()
	{
		if(UserData.instance.liveNotification && !UserData.instance.life.isFull)
		{
			string[] sms_strings = LocaleManager.instance.GetItem("notification-restore-life").Split('|');
			// Range(0, 10) gives 0 to 9, and the modulo keeps the index in range. For example, 3
			// variants and a roll of 7 give index 1. Variants beyond the tenth are never chosen.
			int index = UnityEngine.Random.Range(0, 10) % sms_strings.Length;
			string text = sms_strings [index];

			string localkey = "Инди Кот";
			if(Main.GetApplicationSystemLanguage () != "ru")
			{
				localkey = "Indy Cat";
			}
			// Delay until lives are full is the time to the next increment plus one period for
			// each further missing life. For example, count 2 of max 5 with period P adds 2P.
			MobileNotification.Create(43355, LocaleManager.instance.GetItem("newNotification"), localkey, text, UserData.instance.life.GetTimeToNextAutoIncrement() + (UserData.instance.life.maxCount - UserData.instance.life.count - 1) * UserData.instance.life.autoIncrementPeriod);
			Debug.Log("Application Did Enter Background");
		}
	}
	
	private void ComeBack(int secondsInterval = 86400)
	{
		if(UserData.instance.mainNotification)
		{
			string localkey = "Инди Кот";
			if(Main.GetApplicationSystemLanguage () != "ru")
			{
				localkey = "Indy Cat";
			}
			string[] sms_strings = LocaleManager.instance.GetItem("notification-come-back1").Split('|');
			string title = LocaleManager.instance.GetItem("newNotification");
			int index = UnityEngine.Random.Range(0, 10) % sms_strings.Length;
			string text = sms_strings [index];
			// All three reminders are skipped when the chosen first-reminder text is "Undefined".
			if(text != "Undefined")
			{
				MobileNotification.Create(43360, title, localkey, text, 86400);
				sms_strings = LocaleManager.instance.GetItem("notification-come-back2").Split('|');
				index = UnityEngine.Random.Range(0, 10) % sms_strings.Length;
				text = sms_strings [index];
				MobileNotification.Create(43361, text, localkey, text, 259200);
				sms_strings = LocaleManager.instance.GetItem("notification-come-back3").Split('|');
				index = UnityEngine.Random.Range(0, 10) % sms_strings.Length;
				text = sms_strings [index];
				MobileNotification.Create(43362, text, localkey, text, 604800);
			}
		}
	}
}
