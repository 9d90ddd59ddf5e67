/*
 * Keeps per-device analytics counters for an integration: how often each level was started and
 * completed, and how often each popup was shown and clicked. It also tracks whether the final drop
 * was taken, plus counts for the integration button and notification. LoadFromSave rebuilds these
 * from a JSON array, and GetStatisticsJson writes them back as one in the same record shapes, so
 * the two round-trip. Each record's "type" field picks which counter it feeds.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A value type, so an update must write the changed copy back into the dictionary, as
/// AddPopupStatistic does.
/// </summary>
public struct PopupStatistics {
    public int showCount;
    public int clickCount;
}

public class IntegrationStatistics {
    private const string TYPE_LEVEL = "level";
    private const string TYPE_POPUP = "pop_up";
    private const string TYPE_COMMON = "common";
    private const string TYPE_EVENT = "event";
    
    private const string LEVEL_STATUS_START = "start";
    private const string LEVEL_STATUS_COMPLETE = "complete";

    private const string EVENT_BUTTON = "button";
    private const string EVENT_NOTIFICATION = "notification";
    
    private const int EVENT_STATUS_CLICK = 1;
    private const int EVENT_STATUS_SHOW = 0;
    
    public bool isTakenFinalDrop;

    /// <summary>
    /// Both level dictionaries map a level id to a count.
    /// </summary>
    private readonly Dictionary<int, int> _startLevels = new Dictionary<int, int>();
    private readonly Dictionary<int, int> _completeLevels = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by popup id.
    /// </summary>
    private readonly Dictionary<int, PopupStatistics> _popupStatistics = new Dictionary<int, PopupStatistics>();
    public int integrationButtonClickCount;
    public int integrationButtonShowCount;
    public int integrationNotificationCount;

    /// <summary>
    /// Only the three dictionaries are cleared; the flag and the three button and notification
    /// counters keep their values unless a record overwrites them. The token is turned back into
    /// text and parsed as an array. When the same key appears twice, the later record wins.
    /// </summary>
    public void LoadFromSave(JToken data) {

        _startLevels.Clear();
        _completeLevels.Clear();
        _popupStatistics.Clear();

        if (data == null) {
            return;
        }

        JArray jsonArray = JArray.Parse(data.ToString());
        if (jsonArray == null) {
            return;
        }

        foreach (JToken token in jsonArray) {

            if ((string)token["type"] == TYPE_LEVEL) {
                // Any level status other than "start" counts as a completion.
                if ((string)token["status"] == LEVEL_STATUS_START) {
                    _startLevels[(int)token["level_id"]] = (int)token["count"];
                } else {
                    _completeLevels[(int)token["level_id"]] = (int)token["count"];
                }
            } else if ((string)token["type"] == TYPE_POPUP) {
                _popupStatistics[(int)token["pop_up_id"]] = new PopupStatistics() {
                    showCount = (int)token["pop_up_show"],
                    clickCount = (int)token["pop_up_click"]
                };
            } else if ((string)token["type"] == TYPE_COMMON) {
                // drops_count 1 means taken; any other value sets the flag to false.
                isTakenFinalDrop = (int)token["drops_count"] == 1;
            } else if ((string)token["type"] == TYPE_EVENT) {
                
                // Event records name their kind under the key "event". Button records split by
                // status: 0 for shows, 1 for clicks.
                if ((string)token[TYPE_EVENT] == EVENT_BUTTON) {
                    if ((int)token["status"] == EVENT_STATUS_SHOW) {
                        integrationButtonShowCount = (int)token["count"];
                    } else if ((int)token["status"] == EVENT_STATUS_CLICK) {
                        integrationButtonClickCount = (int)token["count"];
                    }
                } else if ((string)token[TYPE_EVENT] == EVENT_NOTIFICATION) {
                    integrationNotificationCount = (int)token["count"];
                }
            }
        }
    }
    
    public void AddStartLevel(int id) {
        // A level seen for the first time starts from 0, so its first call stores 1.
        int startCount = _startLevels.ContainsKey(id) ? _startLevels[id] : 0;
        _startLevels[id] = startCount + 1;
    }

    public void AddCompleteLevel(int id) {
        int completeCount = _completeLevels.ContainsKey(id) ? _completeLevels[id] : 0;
        _completeLevels[id] = completeCount + 1;
    }

    /// <summary>
    /// Either counter, both or neither can be raised in one call; an unknown id starts from zero
    /// counts.
    /// </summary>
    public void AddPopupStatistic(int id, bool isShow, bool isClick) {
        PopupStatistics stats = _popupStatistics.ContainsKey(id) ? _popupStatistics[id] : new PopupStatistics();
        if (isShow) {
            stats.showCount++;    
        }

        if (isClick) {
            stats.clickCount++;
        }
        
        _popupStatistics[id] = stats;
    }

    /// <summary>
    /// Each record includes the device's unique identifier as platform_id. A level with id 12
    /// started twice becomes one record with status "start" and count 2. The common record and all
    /// three event records are written every time, even when their counts are zero.
    /// </summary>
    public string GetStatisticsJson() {

        JArray jArray = new JArray();

        foreach (KeyValuePair<int, int> pair in _startLevels) {
            JObject jObject = new JObject {
                {"type", TYPE_LEVEL},
                {"platform_id", SystemInfo.deviceUniqueIdentifier},
                {"level_id", pair.Key},
                {"status", LEVEL_STATUS_START},
                {"count", pair.Value}
            };
            
            jArray.Add(jObject);
        }

        foreach (KeyValuePair<int, int> pair in _completeLevels) {
            JObject jObject = new JObject {
                {"type", TYPE_LEVEL},
                {"platform_id", SystemInfo.deviceUniqueIdentifier},
                {"level_id", pair.Key},
                {"status", LEVEL_STATUS_COMPLETE},
                {"count", pair.Value}
            };
            
            jArray.Add(jObject);
        }

        foreach (KeyValuePair<int, PopupStatistics> pair in _popupStatistics) {
            JObject jObject = new JObject {
                {"type", TYPE_POPUP},
                {"platform_id", SystemInfo.deviceUniqueIdentifier},
                {"pop_up_id", pair.Key},
                {"pop_up_show", pair.Value.showCount},
                {"pop_up_click", pair.Value.clickCount},
            };
            
            jArray.Add(jObject);
        }

        JObject jObjectCommon = new JObject {
            {"type", TYPE_COMMON},
            {"platform_id", SystemInfo.deviceUniqueIdentifier},
            {"drops_count", isTakenFinalDrop ? 1 : 0},
            
        };
        
        jArray.Add(jObjectCommon);

        JObject jObjectEventClick = new JObject {
            {"type", TYPE_EVENT},
            {TYPE_EVENT, EVENT_BUTTON},
            {"platform_id", SystemInfo.deviceUniqueIdentifier},
            {"status", EVENT_STATUS_CLICK},
            {"count", integrationButtonClickCount},
            
        };
        
        jArray.Add(jObjectEventClick);

        JObject jObjectEventShow = new JObject {
            {"type", TYPE_EVENT},
            {TYPE_EVENT, EVENT_BUTTON},
            {"platform_id", SystemInfo.deviceUniqueIdentifier},
            {"status", EVENT_STATUS_SHOW},
            {"count", integrationButtonShowCount},
            
        };
        
        jArray.Add(jObjectEventShow);

        // The notification record carries no status, and LoadFromSave does not read one for it.
        JObject jObjectEventNotification = new JObject {
            {"type", TYPE_EVENT},
            {TYPE_EVENT, EVENT_NOTIFICATION},
            {"platform_id", SystemInfo.deviceUniqueIdentifier},
            {"count", integrationNotificationCount},
            
        };
        
        jArray.Add(jObjectEventNotification);
        
        return jArray.ToString();
    }
}
