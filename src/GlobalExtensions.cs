using System;
using System.Collections.Generic;
using PFExtensions;

/// <summary>
/// Extension methods on collections, timestamps and strings. They sit in the global namespace
/// because LevelData and WindowsManager call them without importing PFExtensions.
/// </summary>
public static class GlobalExtensions
{
    public static T GetRandomElement<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
            return default(T);
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Takes the last element, so a list filled with Add works as a stack.
    /// </summary>
    public static T Pop<T>(this List<T> list)
    {
        if (list.Count == 0)
            return default(T);
        T item = list[list.Count - 1];
        list.RemoveAt(list.Count - 1);
        return item;
    }

    /// <summary>
    /// Picks an item with the chance weight / total weight; null when no item has weight.
    /// </summary>
    public static AdvDropListItem GetRandomElementByWeight(this AdvDropListItem[] items)
    {
        int total = 0;
        foreach (AdvDropListItem item in items)
            total += Math.Max(0, item.weight);
        int roll = UnityEngine.Random.Range(0, total);
        foreach (AdvDropListItem item in items)
        {
            roll -= Math.Max(0, item.weight);
            if (roll < 0)
                return item;
        }
        return null;
    }

    public static DateTime TimestampToDate(this int timestamp)
    {
        return PFExtension.TimestampToDateTime(timestamp);
    }

    public static DateTime TimestampToDateTime(this int timestamp)
    {
        return PFExtension.TimestampToDateTime(timestamp);
    }

    public static DateTime TimestampToDateTimeUtc(this int timestamp)
    {
        return PFExtension.TimestampToDateTimeUtc(timestamp);
    }

    public static string SecondsToTime(this int seconds, bool showHours = true, bool showMinutes = true, bool showSeconds = true)
    {
        return PFExtension.SecondsToTime(seconds, showHours, showMinutes, showSeconds);
    }

    public static int GetTimestamp(this DateTime date)
    {
        return PFExtension.GetTimestamp(date);
    }

    public static string toString(this string[] items, string separator)
    {
        return string.Join(separator, items);
    }
}
