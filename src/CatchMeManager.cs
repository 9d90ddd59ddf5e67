/*
 * A lazily created single instance that records the player's progress through the catch-me chase
 * in UserData.instance.catchMe and pays the reward at the target level. TryGiveReward always
 * updates the current level and path first, then pays only when the level matches TargetLevel and
 * no cooldown is active. Settings come from library item 1 when the instance is first built, so
 * CatchMeLibrary must be ready by then.
 */
using System.Collections.Generic;
using PFExtensions;
using UnityEngine;

public class CatchMeManager
{
    private static CatchMeManager _instance;
    private CatchMeLibItem _catchMeSettings;
    
    public bool NeedToRun { get; set; }
    public bool IsRunning { get; set; }
    
    public static CatchMeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CatchMeManager();
            }

            return _instance;
        }
    }

    public CatchMeManager()
    {
        _catchMeSettings = CatchMeLibrary.instance.GetItem(1);
        IsRunning = false;
    }

    public CatchMeLibItem GetSettings()
    {
        return _catchMeSettings;
    }

    public void TryGiveReward(int levelDotID)
    {
        UpdateCurrentState(levelDotID);
        
        // After a payout TargetLevel is 0 and IsCooldown is true, so repeat calls for the same
        // level pay nothing more.
        if (UserData.instance.catchMe.TargetLevel == levelDotID
            && !UserData.instance.catchMe.IsCooldown)
        {
            // Drops are picked for the targets that TargetLibrary finds suitable, and the drops of
            // each list are applied in turn.
            TargetedDrops.TDrops drops = CatchMeLibrary.instance.GetDropByTargeting(TargetLibrary.instance.FindAllSuitableItems());
            
            foreach (TargetedDrops.TDrops.DropsList d in drops.list)
            {
                UserData.instance.ApplyDrops(d.drops);                
            }

            UserData.instance.catchMe.TargetLevel = 0;
            UserData.instance.Save(true);
            MapUI.NeedShowCatchMeRewardPopup = true;
            
            UserData.instance.catchMe.ChaseEndTime = PFExtension.GetTimestamp();
            UserData.instance.catchMe.IsCooldown = true;
        }
    }

    private void UpdateCurrentState(int levelDotID)
    {
        UserData.instance.catchMe.CurrentLevel = levelDotID;
        
        UpdatePath(levelDotID);
    }
    
    
    private void UpdatePath(int levelDotID)
    {
        UserData.instance.catchMe.KittenPath.Remove(levelDotID);
        // Clamped at zero: with 0 levels left, a visit gives -1, which is reset to 0.
        UserData.instance.catchMe.LevelsLeft--;
        
        if (UserData.instance.catchMe.LevelsLeft < 0)
        {
            UserData.instance.catchMe.LevelsLeft = 0;
        }
    }
}
