/*
 * Creates and owns the movie-clip pools for gameplay effects: gem boom and explosion, bombs, line
 * clears, the color bomb and boost visuals. The constructor loads the shared effects prefab first
 * and then builds each group's pools, some from the effects prefab and some from the gems prefab.
 * Preload pre-fills most pools with per-effect counts, and Clear empties every pool. The
 * extra-time and timer-bomb prefabs are not pooled; they are loaded from Resources each time their
 * property is read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PFExtensions;
using UnityEngine;

public class SpecialEffectsContent
{
    #region boom effect
    
    public MovieClipPoolHelper   boom{ get; private set; }
    public MovieClipPoolHelper   explosion{ get; private set; }

    #endregion
    
    private GameObject prefab;
    
    public SpecialEffectsContent()
    {
        // Must be assigned before the Init calls, since InitBoom, InitBomb, InitLine and
        // InitBoosts build pools from it.
        prefab    = Resources.Load<GameObject>("SpecialEffects/effects");
        
        InitBoom();
        InitBomb();
        InitLine();
        InitColorBomb();
        InitBoosts();
    }

    private void InitBoom()
    {
        // Boom and explosion come from the gems prefab, while the timer-bomb blast uses the
        // effects prefab.
        var gemsPrefab = Resources.Load<GameObject>("Gems/gems");
        boom                = new MovieClipPoolHelper(gemsPrefab, "boom");
        explosion           = new MovieClipPoolHelper(gemsPrefab, "explosion");
        timerBombBoom       = new MovieClipPoolHelper(prefab, "boom_bomb");

    }

    #region bomb effect
    
    public MovieClipPoolHelper   bombFront{ get; private set; }
    public MovieClipPoolHelper   bombBoom{ get; private set; }
    public MovieClipPoolHelper   bombBigBoom{ get; private set; }
    public MovieClipPoolHelper   timerBombBoom{ get; private set; }

    #endregion

    private void InitBomb()
    {
        bombFront           = new MovieClipPoolHelper(prefab, "bomb_front");
        bombBoom            = new MovieClipPoolHelper(prefab, "bomb_boom");
        bombBigBoom         = new MovieClipPoolHelper(prefab, "bomb_big_boom");
    }

    #region timer bomb
    /// <summary>
    /// Each read calls Resources.Load again rather than keeping a reference.
    /// </summary>
    public GameObject   extraTime { get { return Resources.Load<GameObject>("SpecialEffects/extraTime/ExtraTime"); } }
    public GameObject   timerBomb { get { return Resources.Load<GameObject>("SpecialEffects/timerBomb/timerBomb"); } }

    #endregion

    #region line effect

    public MovieClipPoolHelper   lineFront{ get; private set; }
    public MovieClipPoolHelper   lineBoom1{ get; private set; }
    public MovieClipPoolHelper   lineOver1{ get; private set; }
    public MovieClipPoolHelper   lineBoom3{ get; private set; }
    public MovieClipPoolHelper   lineOver3{ get; private set; }

    #endregion
    
    private void InitLine()
    {
        lineFront           = new MovieClipPoolHelper(prefab, "polosatik_front");
        lineBoom1           = new MovieClipPoolHelper(prefab, "polosatik_boom1");
        lineOver1           = new MovieClipPoolHelper(prefab, "polosatik_over1");
        lineBoom3           = new MovieClipPoolHelper(prefab, "polosatik_boom3");
        lineOver3           = new MovieClipPoolHelper(prefab, "polosatik_over3");
    }

    #region color bomb 

    public MovieClipPoolHelper   colorBombToken{ get; private set; }
    public MovieClipPoolHelper   colorBombBlast{ get; private set; }

    #endregion

    void InitColorBomb()
    {
        var gemsPrefab = Resources.Load<GameObject>("Gems/gems");
        colorBombToken = new MovieClipPoolHelper(gemsPrefab, "token_gem");
        colorBombBlast = new MovieClipPoolHelper(gemsPrefab, "token_blast");
    }

    #region boosts

    public MovieClipPoolHelper   boostWhipHit{ get; private set; }
    public MovieClipPoolHelper   boostPawHand{ get; private set; }
    public MovieClipPoolHelper   boostCoinGem{ get; private set; }
    public MovieClipPoolHelper   boostCoinBlast{ get; private set; }

    #endregion
    
    void InitBoosts()
    {
        boostWhipHit        = new MovieClipPoolHelper(prefab, "lasso");
        boostPawHand        = new MovieClipPoolHelper(prefab, "hand");
        boostCoinGem        = new MovieClipPoolHelper(prefab, "coin_gem");
        boostCoinBlast      = new MovieClipPoolHelper(prefab, "coin_blast");
    }

    public void Preload()
    {
        // Fill counts range from 50 (gem booms and color-bomb blasts) down to 1 (line over3/boom3
        // and each boost effect); lineFront gets no pre-fill.
        boom.Fill(50);
        explosion.Fill(10);

        bombFront.Fill(5);
        bombBoom.Fill(5);
        bombBigBoom.Fill(3);
        
        timerBombBoom.Fill(3);
        
        lineOver1.Fill(5);
        lineBoom1.Fill(5);
        
        lineOver3.Fill(1);
        lineBoom3.Fill(1);

        colorBombToken.Fill(5);
        colorBombBlast.Fill(50);
        
        boostWhipHit.Fill(1);
        boostPawHand.Fill(1);
        boostCoinGem.Fill(1);
        boostCoinBlast.Fill(1);
    }

    public void Clear()
    {
        // Empties every pool the constructor created, including lineFront.
        boom.Clear();
        explosion.Clear();

        bombFront.Clear();
        bombBoom.Clear();
        bombBigBoom.Clear();

        timerBombBoom.Clear();
        
        lineFront.Clear();
        lineBoom1.Clear();
        lineOver1.Clear();
        lineBoom3.Clear();
        lineOver3.Clear();

        colorBombToken.Clear();
        colorBombBlast.Clear();
        
        boostWhipHit.Clear();
        boostPawHand.Clear();
        boostCoinGem.Clear();
        boostCoinBlast.Clear();
    }
}
