/*
 * Holds a country-code preference key, an attempt count and a callback; construction does nothing.
 */
using System;
using UnityEngine;

public class CountryDetector
{
    private const string PLAYER_PREFS_KEY = "CountryCode";
    private const int CHECK_ATTEMPTS = 20;

    private Action<string> _onCountryIdentify;

    public CountryDetector()
    {
    }
}
