/*
 * Runs the two star animation phases of the win window: first the earned stars, then a fade over
 * all stars.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelWinStarsContentController : MonoBehaviour {

	private const float maxMainPartAnimationTime = 2.5f;
	private const float maxFadingPartAnimationTime = 1.1f;

    [SerializeField] private LevelWinWindowController windowController;
    [SerializeField] private List<LevelWinStarController> starsList;
	private bool isMainPartAnimationOn;


	public void AnimateStarsForMainPart(LevelData levelData)
	{
		// Only the first N stars animate, where N is the number of stars the score earns;
		// starsList must hold at least N entries, or indexing throws.
		for (int i = 0; i < levelData.levelLib.GetCompleteStarsCount(levelData.score); i++)
		{
			starsList[i].AnimateStarForMainPart();
		}
	}

    public void AnimateStarsForFadingPart()
    {
        // The fade runs on every star, earned or not.
        foreach (var controller in starsList)
        {
            controller.AnimateStarForFadingPart();
        }
    }
}
