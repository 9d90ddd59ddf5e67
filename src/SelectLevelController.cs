/*
 * Lists up to fifteen completed, non-bonus levels that the player finished with one or two best
 * stars, one-star levels first, as clickable tiles in a grid. Start collects and orders the
 * levels. LoadPillow builds each tile by configuring the shared template object, cloning it and
 * adding the clone to the grid. Each tile's name carries the level's dotID, which OnSelectLevel
 * matches to open the start-level window or, with no lives left, the no-lives window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SelectLevelController : WindowController
{
    [SerializeField]
    protected GameObject closeBtn;
    [SerializeField]
    private GameObject pillowPrefab;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private UITexture digit;
    [SerializeField]
    private UITexture star_1;
    [SerializeField]
    private UITexture star_2;
    [SerializeField]
    private UITexture star_3;

   [SerializeField]
    public UILabel stars_enm;
    [SerializeField]
    public UILabel stars_full;

    
    private List<CompletedLevelStatisticsStruct> pillowsList;
    private List<int> levels = new List<int>();
    private Texture[] digitTexture = new Texture[10];


    protected override void Start()
    {
        base.Start();
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        stars_enm.text = UserData.instance.levelStatistics.GetTotalStarCount().ToString();
       
        // The full-star label sits to the right of the count, offset by the count label's width,
        // so a wider number pushes it further right.
        stars_full.transform.localPosition = new Vector3(stars_enm.transform.localPosition.x + stars_enm.width, -108, 0f);
        
        pillowsList = new List<CompletedLevelStatisticsStruct>();
        List<CompletedLevelStatisticsStruct> someList = new List<CompletedLevelStatisticsStruct>();
        int cycle = 1;
        foreach (CompletedLevelStatisticsStruct clss in UserData.instance.levelStatistics.dict.Values)
        {
            LevelLibItem levelDefOne = LevelLibrary.instance.GetItem(clss.level);
            // Levels with zero or three best stars, and bonus levels, are left out.
            if (clss.bestStarCount != 0 && clss.bestStarCount != 3 && !levelDefOne.isBonusType)
            {
                someList.Add(clss);
            }
            
        }

        // The first pass adds one-star levels and the second adds two-star levels. The loop exits
        // once cycle reaches 3 or the list passes 14 entries, so at most 15 levels are listed.
        while (cycle != 3)    //Добавление уровней в список
        {
            
            foreach (CompletedLevelStatisticsStruct clss in someList)
            {
                if (clss.bestStarCount == cycle)
                {
                    pillowsList.Add(clss);
                }
                // This check runs after each add, so the list stops at 15 entries.
                if (pillowsList.Count > 14)
                {
                    break;
                }
            }
            if (cycle != 3)
                cycle++;
            if (cycle == 3 || pillowsList.Count > 14)
                break;
        }
        LoadPillow();
        Open();
    }

    private void LoadPillow()
    {
        for (int i = 0; i < 10; i++)
        {
            // Textures dgt_color_0 to dgt_color_9 are loaded so that a digit character can index
            // its own texture.
            digitTexture[i] = (Texture)Resources.Load("Digits/dgt_color_" + i);

        }

        // The initial textures of star_3 and star_1 are kept as the two star images. Each tile
        // resets all three stars to star_1's original texture, then switches star_1 when there is
        // at least one best star and star_2 when there are two.
        Texture starEmpty = star_3.mainTexture;
        Texture starFull = star_1.mainTexture;
        star_3.mainTexture = starFull;

        // The template is active while it is cloned, so the clones start active; it is deactivated
        // again after the loop.
        pillowPrefab.gameObject.SetActive(true);
        
        
        foreach (CompletedLevelStatisticsStruct clss in pillowsList)
        {

            star_1.mainTexture = starFull;
            star_2.mainTexture = starFull;
            star_3.mainTexture = starFull;

            levels.Add(clss.level);
            if (clss.level != 0)
            {
                if (clss.bestStarCount >= 1)
                {
                    star_1.mainTexture = starEmpty;
                }
                if (clss.bestStarCount >= 2)
                {
                    star_2.mainTexture = starEmpty;
                }
            }

            LevelLibItem levelDef = LevelLibrary.instance.GetItem(clss.level);

            // Instantiate appends "(Clone)" to this name, and OnSelectLevel compares against that
            // result.
            pillowPrefab.name = levelDef.dotID.ToString();
            string text = levelDef.dotID.ToString();

            digit.name = text.Substring(0, 1);
            digit.mainTexture = digitTexture[Convert.ToInt32(digit.name)];
            // The first digit is shifted left by 6 for each extra digit; e.g. dotID 123 puts it at
            // x = -3 - 2*6 = -15.
            digit.transform.localPosition = new Vector3(-3 - (text.Length - 1) * 6, 24, 0);

            GameObject pillow = Instantiate(pillowPrefab);
            UIEventListener.Get(pillow).onPress += OnSelectLevel;
            pillow.transform.parent = transform.Find("Body");
            pillow.transform.localScale = transform.Find("Body").localScale;
            

            for (int i = 0; i < (text.Length - 1); i++)
            {
                digit.name = text.Substring(i + 1, 1);
                UITexture digitSigned = (UITexture)Instantiate(digit);
                digitSigned.mainTexture = digitTexture[Convert.ToInt32(digit.name)];

                digitSigned.transform.parent = pillow.transform;
                // Further digits step right by 15 from the first; for 123, '2' lands at 0 and '3'
                // at 15.
                digitSigned.transform.localPosition = digit.transform.localPosition + new Vector3((i + 1) * 15, 0, 0);
                digitSigned.transform.localScale = pillow.transform.localScale;
            }

            grid.AddChild(pillow.transform);
        }

        pillowPrefab.gameObject.SetActive(false);
    }

    void Update()
    {

    }



    protected void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close(false, true);
        }
    }

    protected void OnSelectLevel(GameObject btn, bool isPressed)
    {

        if (isPressed)
        {
           // Picks the level whose dotID plus "(Clone)" equals the pressed tile's name; with no
           // match, List.Find returns 0.
           int level = levels.Find(lli => LevelLibrary.instance.GetItem(lli).dotID + "(Clone)" == btn.name);
            // Lives are checked before the start window is shown; the selector closes in either
            // case.
            if (UserData.instance.life.count > 0)
            {
                WindowsManager.instance.ShowStartLevel(LevelLibrary.instance.GetItem(level));
            }
            else
            {
                WindowsManager.instance.ShowNoLives();
                AudioManager.instance.Play("end_energy", false, gameObject, 1f);
            }
            Close(false, true);
        }
    }


}
