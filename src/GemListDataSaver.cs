/*
 * A save snapshot of a gem list: one GemDataSaver per gem, in list order, plus per-type counters
 * that callers set.
 */
using System.Collections.Generic;

public class GemListDataSaver {
    public GemListDataSaver(List<GemData> list) {
        saveList = new List<GemDataSaver>();
        foreach (var cell in list) {
            GemDataSaver saver = new GemDataSaver(cell);
            saveList.Add(saver);
        }
    }
    public List<GemDataSaver> saveList { get; private set; }

    public int runeCount;
    public int coinCount;
    public int clewCount;
    public int birdCount;
    public int timerBombCount;
    public int fishCount;
}
