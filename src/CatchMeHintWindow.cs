/*
 * Shows a localized hint title and a countdown of the catch-me time left, updated once a second.
 * When the time runs out, it records the chase end timestamp, sets cooldown, and destroys both its
 * own game object and the given KittenAnimator component.
 */
using UnityEngine;
using PFExtensions;


public class CatchMeHintWindow : MonoBehaviour
{
    [SerializeField] private UILabel _hintTitle;
    [SerializeField] private UILabel _timer;
    
    private KittenAnimator _kitten;
    
    public void Init(KittenAnimator kitten)
    {
        _kitten = kitten;
        
        _hintTitle.text = LocaleManager.instance.GetItem("catchMe_hint_title");
        UpdateTimer();
    }

    private void UpdateTimer()
    {
        if (UserData.instance.catchMe.GetTimeLeft() > 0)
        {
            _timer.text = UserData.instance.catchMe.GetTimeLeft().SecondsToTime();
            // Reschedules itself every second; the chain stops only when the time left is no
            // longer positive.
            this.Invoke(1f, UpdateTimer);
        }
        else
        {
            UserData.instance.catchMe.ChaseEndTime = PFExtensions.PFExtension.GetTimestamp();
            UserData.instance.catchMe.IsCooldown = true;
          Destroy(gameObject);
          Destroy(_kitten);
        }

    }

}
