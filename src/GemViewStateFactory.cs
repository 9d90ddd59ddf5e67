/*
 * Maps a gem's library item to a new view state by testing the GemLibrary checks in a fixed order
 * and returning on the first match, or null when none matches.
 */
using System;
using UnityEngine;

public class GemViewStateFactory
{
    public static BaseGemViewState CreateState(GemData gem)
    {
        GemLibrary library = GemLibrary.instance;

        // Order matters: an item that passes more than one test gets the earliest state in this
        // chain.
        if (library.IsSimpleItem(gem.libItem))
        {
            return new SimpleGemViewState();
        }

        if (library.IsLineItem(gem.libItem))
        {
            return new LineGemViewState();
        }

        if (library.IsBombItem(gem.libItem))
        {
            return new BombGemViewState();
        }

        if (library.IsColorBombItem(gem.libItem))
        {
            return new ColorBombGemViewState();
        }

        if (library.IsClewItem(gem.libItem))
        {
            return new ClewGemViewState();
        }

        if (library.IsBirdItem(gem.libItem))
        {
            return new BirdGemViewState();
        }

        if (library.IsTimerBombItem(gem.libItem))
        {
            return new TimerBombViewState();
        }

        if (library.IsCoinItem(gem.libItem))
        {
            return new CoinGemViewState();
        }

        if (library.IsMovableGarbageItem(gem.libItem))
        {
            return new MovableGarbageGemViewState();
        }

        if (library.IsAntilineGarbageItem(gem.libItem))
        {
            return new AntilineGarbageGemViewState();
        }

		if (library.IsCatBombItem(gem.libItem))
		{
			return new CatbombGemViewState();
		}

        // Guidable gems are matched by their id being in the library's list rather than by a
        // predicate.
        if (library.guidableGemList.Contains(gem.libItem.id))
        {
            return new GuidableGemViewState();
        }

        if (library.IsSnitchItem(gem.libItem))
        {
            return new SnitchViewState();
        }

        if (library.IsBubbleItem(gem.libItem))
        {
            return new BubbleGemViewState();
        }

        if (library.IsFishItem(gem.libItem))
        {
            return new FishGemViewState();
        }

		// A null result reaches GemView.Load, which then skips state.Load and the fade-in.
		return null;
    }
}
