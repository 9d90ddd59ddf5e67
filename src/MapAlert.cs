/// <summary>
/// Lazily created singleton queue of title and message alerts. Add skips an alert whose title and
/// message both equal a queued one, GetAlert removes and returns the oldest alert or null when none
/// is queued, and Count gives the queue length.
/// </summary>
public class MapAlertItem {

    public MapAlertItem(string title, string message){
        this.title = title;
        this.message = message;
    }

    public string title { get; private set; }
    public string message { get; private set; }

}

public class MapAlerts {

    private static MapAlerts _instance;

    /// <summary>
    /// Oldest alert first; GetAlert takes from index 0.
    /// </summary>
    private System.Collections.Generic.List<MapAlertItem> alertList = new System.Collections.Generic.List<MapAlertItem>();

    public static MapAlerts instance {
        get {
            if(_instance == null) {
                _instance = new MapAlerts();
            }
            return _instance;
        }
    }

    public void Add(MapAlertItem item) {
        // The duplicate check scans the whole list, so each Add costs time in proportion to the
        // queued count.
        if(!AlertExists(item)) {
            alertList.Add(item);
        }
    }

    public void Add(string title, string message) {
        Add(new MapAlertItem(title, message));
    }

    public bool AlertExists(MapAlertItem alert) {
        foreach(MapAlertItem a in alertList) {
            // String equality compares contents, so separate items with the same text count as
            // duplicates.
            if(a.title == alert.title && a.message == alert.message) {
                return true;
            }
        }
        return false;
    }

    public MapAlertItem GetAlert() {
        MapAlertItem item = null;
        if(alertList.Count > 0) {
            item = alertList[0];
            alertList.RemoveAt(0);
        }
        return item;
    }

    public int Count {
        get {
            return alertList.Count;
        }
    }
}
