/*
 * Static hooks for app activation, money spent and tutorial completion; calls to them return
 * without doing anything.
 */
using UnityEngine;

public static class FacebookEventManager
{

    public static void ActivateApp()
    {
    }

	public static void LogMoneySpent(int itemType, int itemId, float amount)
    {
    }


    public static void LogTutorialCompleted(bool isSuccess, int levelId)
    {
    }


}
