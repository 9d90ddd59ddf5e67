/*
 * NewsData copies one news item out of a JSON token. NewsManager, a singleton, keeps them in a
 * list and ShowNews shows them one at a time from the front. Each item is removed once its
 * window's close callback runs, then the next one is shown. Social-only items are dropped unshown
 * when the game is not synchronized, and the caller's callback runs once the list is empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class NewsData
{
    public int id;
    public string title;
    public string description;
    public string buttonTitle;

    public string target;
    public string targetID;
    public string link;
    public bool socialOnly;


    public string pictureURL;

    public NewsData(JToken token)
    {
        id = (int)token["id"];
        title = (string)token["title"];
        description = (string)token["description"];
        buttonTitle = (string)token["button_title"];

        target = (string)token["target"];
        targetID = (string)token["target_id"];
        link = (string)token["link"];
        // Only the exact string "yes" marks an item social-only; any other or missing value gives
        // false.
        socialOnly = ((string)token["only_social"] == "yes");

        pictureURL = (string)token["picture"];
    }
}

public class NewsManager
{
    List<NewsData> list = new List<NewsData>();
    private static readonly NewsManager _instance = new NewsManager();

    public static NewsManager instance { get { return _instance; } }

    /// <summary>
    /// A null token leaves the current list untouched; otherwise the list is replaced with one
    /// entry per child.
    /// </summary>
    public void Load(JToken token)
    {
        if (token == null)
            return;

        list.Clear();

        foreach (JToken child in token)
        {
            NewsData data = new NewsData(child);
            list.Add(data);
        }
    }

    public void ShowNews(Action callback = null)
    {
        if (list.Count == 0)
        {
            if (callback != null)
                callback();
        }
        else
        {
            NewsData news = list[0];

            if (news.socialOnly && !SettingsManager.IsSynchronized())
            {
                list.Remove(news);
                ShowNews(callback);
                return;
            }

            WindowsManager.instance.ShowNews(news, () => 
            { 
                list.Remove(news);
                ShowNews(callback); 
            });
        }
    }

    public void RemoveNews(int newsID)
    {
        // Find returns null for an unknown id, and removing null leaves the list unchanged.
        list.Remove(list.Find(i => i.id == newsID));
    }
}
