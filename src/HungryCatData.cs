using UnityEngine;
using PFExtensions;
public class HungryCatData
{
	public HungryCatView CatView{ get; private set; }
	public int CurrentPhase { get; set; }
    public int HungerCounter { get; set; }
	public int startHungerCounter;
    public bool IsHunger
    {
        get { return HungerCounter > 0; }
    }
    public int EstimatedPhase
    {
        get
		{
			// Checking the counter first keeps a zero startHungerCounter out of the division.
			if (HungerCounter <= 0) {
				return 4;
			}
			// Integer division truncates toward zero before the floor: with a start of 10,
			// counters 7, 4 and 1 give phases 1, 2 and 3, and the full counter gives 0.
			return (int)Mathf.Floor(-3 * HungerCounter/startHungerCounter + 3);
		}
	}

    public void CreateView(CellView cellView)
    {
        // Create needs CurrentPhase to be set already, since it picks the cat's clip pool from it.
        CatView = cellView.gameObject.AddComponent<HungryCatView>();
        CatView.Create(cellView, this);
        CatView.CreateBackground();
        CatView.CreateMouth();
    }

    public void Load(int hungerCounter)
    {
        HungerCounter = hungerCounter;
        startHungerCounter = hungerCounter;
    }

    public void DecrementHungerCounter()
    {
        HungerCounter--;
    }
}
