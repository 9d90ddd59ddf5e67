/*
 * Tracks every hungry cat on the level. It splits the level's fish count among the cats as hunger
 * counters, picks a cat to feed and moves the cat to a later phase as it eats. Cats are added
 * through CreateCatView and must all exist before Load divides the fish among them. A save passed
 * to SetSave is held until RestoreCatsFromSave applies it, and until then SaveCatsState returns
 * that save instead of the live values.
 */
using System.Collections.Generic;
using UnityEngine; 
using PFExtensions;
public class HungryCatManager
{
	public const int CAT_PHASE_1 = 1;
	public const int CAT_PHASE_2 = 2;
	public const int CAT_PHASE_3 = 3;
	public const int CAT_PHASE_4 = 4;
	public const int CAT_PHASES_COUNT = 4;

    public static HungryCatManager Instance { get; private set; }

    private List<HungryCatData> catList = new List<HungryCatData>();
    public List<HungryCatData> CatList
	{
		get { return catList; }
	}

    private int totalFishCount;

    public HungryCatManager()
    {
        Instance = this;
    }

    public void Load(LevelData level)
    {
        totalFishCount = level.fishCountToCollect;
        LoadCatCounters();
    }

    private void LoadCatCounters()
    {
		int countsCount = catList.Count;
		// Expects at least one cat: 10 fish over 3 cats gives 3 each, and the loop below adds the
		// remainder to cat 0, so the counters are 4, 3, 3.
		int count = (int)Mathf.Floor(totalFishCount / countsCount);
		
		for(int i=catList.Count - 1; i >= 0; i--)
		{
			if(i == 0)
			{
				count += (totalFishCount - countsCount * count);
			}
			catList[i].Load(count);
        }
    }

    public HungryCatView CreateCatView(CellView cellView)
    {
        var data = new HungryCatData();
        // Set before CreateView, which picks the clip pool from the phase.
        data.CurrentPhase = CAT_PHASE_1;
        data.CreateView(cellView);
        catList.Add(data);
        return data.CatView;
    }

    private void ShowEatingCat(HungryCatData data)
    {
        // обновление внешнего вида кота и его состояния
        if (data.CurrentPhase != data.EstimatedPhase && data.CurrentPhase <= CAT_PHASE_4)
        {
            data.CurrentPhase = data.EstimatedPhase;
            data.CatView.ChangeView();
            data.CatView.PlayStay();
        }

        // играем проигрывание "ест"
        data.CatView.PlayEat();
    }

    public HungryCatData GetHungryCat()
	{
		HungryCatData data;
		var hungryCatList = new List<HungryCatData>();

		foreach(HungryCatData currentCat in catList){
			if(currentCat.IsHunger){
				hungryCatList.Add(currentCat);
			}
		}

		// When no cat is hungry any more, the pick is made from all cats.
		if(hungryCatList.Count == 0){
			hungryCatList = catList;
		}

        data = hungryCatList.GetRandomElement<HungryCatData>();
		
		return data;
	}

    List<HungryCatSaveStruct> _catSave;
    public List<HungryCatSaveStruct> SaveCatsState() 
    {
        // A save that is loaded but not yet restored is returned as it is, so saving in between
        // keeps the loaded values.
        if (_catSave != null && _catSave.Count > 0)
        {
           return _catSave; 
        }

        var saveData = new List<HungryCatSaveStruct>();
        for (int i = 0; i < catList.Count; i++)
        {
            var saveCat = new HungryCatSaveStruct(catList[i].CurrentPhase, catList[i].HungerCounter, catList[i].startHungerCounter);
            saveData.Add(saveCat);
        }

        return saveData;        
    }

    public void SetSave(List<HungryCatSaveStruct> save) {
        _catSave = new List<HungryCatSaveStruct>(save);
    }

    public void RestoreCatsFromSave()
    {
        if (_catSave == null || _catSave.Count <= 0)
        {
            return;
        }

        // Save entries are matched to cats by index, so the save must list the cats in the same
        // order with at least as many entries.
        for (int i = 0; i < catList.Count; i++)
        {
            int index = i;
            catList[index].HungerCounter = _catSave[index].hungerCounter;
            catList[index].startHungerCounter = _catSave[index].startHungerCounter;
            if (catList[index].CurrentPhase != _catSave[index].currentPhase) {
                catList[index].CurrentPhase = _catSave[index].currentPhase;
                // The cell view is rebound before the new clip and mouth are attached to it.
                catList[index].CatView.InitCellViewAfterLoadFromSave();
                catList[index].CatView.ChangeView();
                catList[index].CatView.CreateMouth();
                catList[index].CatView.PlayStay();
            }

            // The pending save is dropped after the last cat so that later saves read live values;
            // with no cats it is kept.
            if (index == catList.Count - 1){
                _catSave.Clear();
            }
        }
    }

    public void FeedCat(HungryCatData data)
    {
        // The counter drops before ShowEatingCat, whose phase estimate reads the new value.
        data.DecrementHungerCounter();
        ShowEatingCat(data);
    }

    public void Clear()
    {
        catList.Clear();
    }
}

public struct HungryCatSaveStruct {
    public int currentPhase;
    public int hungerCounter;
    public int startHungerCounter;

    public HungryCatSaveStruct (int currentPhase, int hungerCounter, int startHungerCounter) 
    {
        this.currentPhase = currentPhase;
        this.hungerCounter = hungerCounter;
        this.startHungerCounter = startHungerCounter;
    }

    public override string ToString()
    {
        return string.Format("HungryCatSaveStruct: currentPhase = {0}; hungerCounter = {1}; startHungerCounter = {2}", currentPhase, hungerCounter, startHungerCounter);
    }
}
