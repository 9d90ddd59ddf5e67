/*
 * Fisher–Yates shuffle in place: as n counts down, slot n swaps with a random index in 0..n. Lists
 * with fewer than two elements are left unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public static class ArrayHelper
{
    public static void Shuffle<T>(this IList<T> list)
    {
        var rng = new System.Random();
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
