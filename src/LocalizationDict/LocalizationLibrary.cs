/*
 * Keeps localized strings in a ScriptableObject as a serializable string-to-string dictionary with
 * a version number. Init publishes the asset as the static instance and Clear resets it to null,
 * so instance is null before Init and after Clear.
 */
using System;
using LocalizationDict;
using UnityEngine;


[Serializable]
public class LocalizationLibrary : ScriptableObject
{
    [SerializeField]
    public int version;

    [SerializeField]
    public StringStringDict dict = new StringStringDict();


    // Singleton
    public static LocalizationLibrary instance { get { return _instance; } }
    private static LocalizationLibrary _instance;

    public void Init()
    {
        LocalizationLibrary._instance = this;
    }

    public void Clear()
    {
        LocalizationLibrary._instance = null;
    }
}

namespace LocalizationDict
{
    [Serializable]
    public class StringStringDict : SerializeDictionary<string, string, StringStringPair>
    {
        public void Set(string key, string value)
        {
            // Wraps key and value in a pair and passes it to the base class's Set overload.
            this.Set(new StringStringPair(key, value));
        }
    }

    [Serializable]
    public class StringStringPair : SerializeKeyAndValue<string, string>
    {
        public StringStringPair(string key, string value) : base(key, value)
        {
        }
    }
}
