/*
 * Animates the player's map marker hopping from pillow to pillow, from the level last opened from
 * the map up to the current unlocked level. The constructor collects the pillows in that range and
 * their landing positions, raised when friends are at a level. StartLeapfrog places the marker on
 * the first position, and NextLeap chains Ballistics.Throw calls whose landing callback is
 * NextLeap itself. After the last position, the marker is moved onto the last pillow's unraised
 * position, the current dot is saved as the next starting point and the finish trigger fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapLeapfrog {
    private List <Pillow> pillows;
    private List <Vector2> pillowPositions;
    private MapScene mapScene;
    private Ballistics playerLabel;
    private Animator playerLabelAnimator;

    private Vector2 lastPillowPos;

    /// <summary>
    /// Caps the range: with current dot 20 and last opened dot 3, the start becomes 15, so at most
    /// six pillows take part.
    /// </summary>
    private int MAX_LEVEL_DELTA = 5;

    /// <summary>
    /// Index of the next target position; it starts at 1 because index 0 is where the marker is
    /// placed.
    /// </summary>
    private int curStep = 1;
    private int LastLevelOpenedFromMap {
        get {
            int levelStart = 1;
            LevelLibItem currentLevel = UserData.instance.CurrentUnlockedLevel;
            var currentLevelDotId = currentLevel.dotID;
            // A stored value beyond the current dot is reset to 1 in the saved data, not just for
            // this calculation.
            if(UserData.instance.iLastLevelOpenedFromMap > currentLevelDotId)
                UserData.instance.iLastLevelOpenedFromMap = 1;

            var delta = currentLevelDotId - UserData.instance.iLastLevelOpenedFromMap;
            if(delta > MAX_LEVEL_DELTA)
                levelStart = currentLevelDotId - MAX_LEVEL_DELTA;
            else
                levelStart = UserData.instance.iLastLevelOpenedFromMap;

            return levelStart;
        }
    }

    public MapLeapfrog(MapScene scene) {
        mapScene = scene;

        FormPositionsForLeaps();
    }

    private Pillow GetPillowByLevelId(int levelId) {
        if(mapScene != null) {
            var levelItem = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, levelId);
            // Level to global map entry to map order, which indexes the map clip and its pillows;
            // a missing clip or pillow list returns null and that level is skipped.
            var gmId = levelItem.globalMapID;
            var i = MapLibrary.instance.GetItem(gmId).order;

            var movieClip = mapScene.GetMapMovieClip(i);

            if(movieClip == null)
                return null;

            var pillows = mapScene.GetPillowsByMC(i);
            if(pillows == null)
                return null;

            Pillow pillow;            
            for(var j = 0; j < pillows.Count; j++) {
                pillow = pillows[j];

                // Only usual-type pillows with a matching dot ID qualify.
                if(pillow.level.isUsualType && pillow.level.dotID == levelId) {
                    return pillow;
                }
            }
        }
        return null;
    }

    private void FormPositionsForLeaps() {
        pillows = new List <Pillow>();
        pillowPositions = new List <Vector2>();

        var currentUnlockedLevel = UserData.instance.CurrentUnlockedLevel;
        for(var i = LastLevelOpenedFromMap; i <= currentUnlockedLevel.dotID; ++i) {
            var pillow = GetPillowByLevelId(i);
            if(pillow != null) {
                var pos = (Vector2)pillow.transform.localPosition;
                // Holds the unraised position of the last pillow found; the final hop always ends
                // here.
                lastPillowPos = pos;
                var friendsData = FriendsManager.GetByLevel(i);
                if(friendsData != null) {
                    if(friendsData.Count > 0) {
                        // Landing spots at levels where FriendsManager reports friends are shifted
                        // up by 85 units.
                        pos.y += 85;
                    }
                }
                pillowPositions.Add(pos);

                pillows.Add(pillow);
            }
        }
    }

    public void StartLeapfrog(Ballistics bal) {
        // Once a marker has been given, later calls are ignored.
        if(playerLabel != null)
            return;
        
        playerLabel = bal;
        playerLabelAnimator = playerLabel.GetComponentInChildren<Animator>();
        
        if(pillowPositions != null && pillowPositions.Count > 0) {
            bal.transform.localPosition = pillowPositions[0];
            NextLeap();
        }
    }

    private void NextLeap() {
        // With fewer than two positions nothing happens: no animation, no save and no finish
        // trigger.
        if(pillowPositions.Count > 1) {
            // Plays the friends' animation on the pillow the marker is on; on the first call
            // curStep is 1, so this is pillow 0.
            pillows[curStep - 1].PlayFriendLabelAnim();
            if(curStep < pillowPositions.Count) {
                playerLabel.Throw(pillowPositions[curStep], true, NextLeap);
                curStep++;
            }
            else {
                // If the last target was raised by 85, one more throw lands on the unraised spot;
                // that landing calls NextLeap again, which passes this check.
                if((Vector2)playerLabel.transform.localPosition != lastPillowPos) {
                    playerLabel.Throw(lastPillowPos, true, NextLeap);
                    return;
                }
                // Saved so the next map visit starts its hops from here.
                UserData.instance.iLastLevelOpenedFromMap = UserData.instance.CurrentUnlockedLevel.dotID;

                if(playerLabelAnimator != null) {
                    playerLabelAnimator.SetTrigger("leap_finish");
                }
            }
        }
    }
}
