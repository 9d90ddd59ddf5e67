/*
 * Keeps the state of one board gem in GemData: which library item it is, its colour, line
 * orientation, blast radius, cell, and the lock counters other code raises and lowers around it.
 * The Load methods pick the gem's kind, Transform switches it later, and GemDataSaver copies the
 * saved fields so RestoreFromSave can write them back. GemFallProcessor moves a gem's view down,
 * and sideways if needed, to a target position, one step per Update call. Its Update is registered
 * with the scene through Start, and it returns true on the frame the gem lands, storing the speed
 * it reached in the gem's fallSpeed. InitFallParameters must run before any fall processor is
 * built, because the constructor caps speed against maxSpeed.
 */
using DG.Tweening;
using UnityEngine;
using System.Linq;
using System;

public class GemData
{
    public bool denyScore = false;

    public GemData()
    {
        // The library singleton is captured once here, so GemLibrary.instance must exist before
        // any GemData is created.
        gemLibrary = GemLibrary.instance;
    }

    public bool isPregenerated = true;

    public GemLibItem libItem { get; private set; }
    public ColorLibItem color { get; private set; }
    public bool isVertical { get; private set; }
    public int blowRadius { get; private set; }
    public CellData cell { get; set; }
    public bool isFixed { get; set; }
    public float fallSpeed { get; set; }
    public int lastTransformTimeStamp { get; private set; }
    public bool containsExtraTime { get; private set; }

    int hitLockCount = 0;
    int colorLockCount = 0;
    int cellLockCount = 0;

    public int turnsTillExplosion;
    public bool skipTurnsDecrement;
    public bool skipNextturnsTillExplosionUpdate;
    public bool isExploaded;
    public tk2dSprite sprite;
    public bool movedThisTurn;
    public bool isEating;
    public BubbleController bubbleController;
    public BubbleSaveData bubbleSaveData;

    GemLibrary gemLibrary;

    public void LoadSimple(ColorLibItem color, bool containsExtraTime = false)
    {
        libItem = gemLibrary.simpleItem;
        this.color = color;
        this.containsExtraTime = containsExtraTime;
    }

    public void LoadMovableGarbage()
    {
        libItem = gemLibrary.movableGarbage;
        color = null;
    }

    public void LoadAntilineGarbage()
    {
        libItem = gemLibrary.antilineGarbage;
        color = null;
    }

    public void LoadBird(ColorLibItem color)
    {
        libItem = gemLibrary.birdItem;
        this.color = color;
    }

    public void LoadMouse()
    {
        Debug.Log("LoadMouse");
        libItem = gemLibrary.mouseItem;
    }

    public void LoadTimerBomb(ColorLibItem color)
    {
        libItem = gemLibrary.timerBombItem;
        this.color = color;
    }

    public void LoadFromCustomFillStruct(CustomFillColorStruct customFillStruct)
    {
        // A gem id of zero means a plain simple gem.
        if (customFillStruct.gem != 0)
            libItem = GemLibrary.instance.GetItem(customFillStruct.gem);
        else
        {
            libItem = gemLibrary.simpleItem;
        }

        // Colour, orientation and radius are set only for items that use them, so other fields
        // keep whatever they held before.
        if (libItem.isColored)
            color = ColorLibrary.instance.GetItem(customFillStruct.color);

        if (gemLibrary.IsLineItem(libItem))
            isVertical = customFillStruct.isVerticalLine == "yes";

        if (gemLibrary.IsBombItem(libItem))
            blowRadius = 1;
    }

    public void LoadColorBomb()
    {
        libItem = gemLibrary.colorBombItem;
    }

    public void LoadRune(GemLibItem runeGemLibItem)
    {
        libItem = runeGemLibItem;
    }

    public void LoadCoin()
    {
        libItem = gemLibrary.coinItem;
    }

    public void LoadClew(ColorLibItem color)
    {
        libItem = gemLibrary.clewItem;
        this.color = color;
    }

    public void loadFish(ColorLibItem color)
    {
        libItem = gemLibrary.fishItem;
        this.color = color;
    }



    public void SwapCellWith(GemData other)
    {
        CellData tmpCell = cell;
        cell = other.cell;
        other.cell = tmpCell;
    }

    /// <summary>
    /// The timestamp is recorded before the snitch check, so a snitch gets a fresh stamp even
    /// though its item does not change.
    /// </summary>
    public void Transform(GemLibItem targetlibItem, bool isVertical = false)
    {
        lastTransformTimeStamp = PFExtensions.PFExtension.GetTimestamp();

        if (libItem == GemLibrary.instance.snitchItem)
            return;

        libItem = targetlibItem;
        // Overwritten on every transform, so omitting the argument resets a line gem to
        // horizontal.
        this.isVertical = isVertical;

        if (gemLibrary.IsColorBombItem(targetlibItem))
            color = null;

        // Non-bomb targets leave blowRadius at its previous value.
        if (gemLibrary.IsBombItem(targetlibItem))
            blowRadius = 1;
    }

    public void ChangeColor(ColorLibItem color)
    {
        this.color = color;
    }

    /// <summary>
    /// The three locks are nesting counters: a gem stays locked until every Add has been matched by
    /// a Remove, and the count is not clamped at zero.
    /// </summary>
    public void AddHitLock()
    {
        ++hitLockCount;
    }

    public void RemoveHitLock()
    {
        --hitLockCount;
    }

    public bool isHitLocked
    {
        get
        {
            return hitLockCount > 0;
        }
    }

    public void AddColorLock()
    {
        ++colorLockCount;
    }

    public void RemoveColorLock()
    {
        --colorLockCount;
    }

    public bool isColorLocked
    {
        get
        {
            return colorLockCount > 0;
        }
    }

    public void AddCellLock()
    {
        ++cellLockCount;
    }

    public void RemoveCellLock()
    {
        --cellLockCount;
    }

    public bool isCellLocked
    {
        get
        {
            return cellLockCount > 0;
        }
    }

    public void ExtendBlowRadius()
    {
        // Sets the radius to 2 outright rather than adding to it, so repeated calls have no
        // further effect.
        blowRadius = 2;
    }

    public void Cleanup()
    {
        // Only the three references are cleared; counters, flags and the other fields keep their
        // values.
        libItem = null;   
        color = null;
        cell = null;
    }

    /// <summary>
    /// Copies back the fields GemDataSaver captured; the live bubbleController, containsExtraTime
    /// and lock counts are not part of the snapshot.
    /// </summary>
    public void RestoreFromSave(GemDataSaver savedGem)
    {
        libItem = savedGem.libItem;
        cell = savedGem.cell;
        color = savedGem.color;
        isVertical = savedGem.isVertical;
        blowRadius = savedGem.blowRadius;
        turnsTillExplosion = savedGem.turnsTillExplotion;
        movedThisTurn = savedGem.movedThisTurn;
        isEating = savedGem.isEating;
        bubbleSaveData = savedGem.bubbleSaveData;
    }

    public void LoadSnitch(ColorLibItem color, LevelData levelData)
    {
        libItem = GemLibrary.instance.snitchItem;
        this.color = color;
        movedThisTurn = true;
    }
}

public class GemDataSaver
{
    public GemLibItem libItem;
    public ColorLibItem color;
    public bool isVertical;
    public int blowRadius;
    public CellData cell;
    public int turnsTillExplotion;
    public bool movedThisTurn;
    public bool isEating;
    public SnitchMechanics snitchMechanics;
    public BubbleSaveData bubbleSaveData;

    public GemDataSaver(GemData data)
    {
        libItem = data.libItem;
        color = data.color;
        isVertical = data.isVertical;
        blowRadius = data.blowRadius;
        cell = data.cell;
        turnsTillExplotion = data.turnsTillExplosion;
        movedThisTurn = data.movedThisTurn;
        isEating = data.isEating;

        // Without a controller, bubbleSaveData stays null.
        if (data.bubbleController != null)
        {
            bubbleSaveData = data.bubbleController.GetSaveData();
        }
    }
}


public class GemFallProcessor
{
    /// <summary>
    /// Shared by every fall processor and set only through InitFallParameters.
    /// </summary>
    static float acceleration;
    static float maxSpeed;
    static float maxDiagonalSpeed;

    GemData gem;
    GemView view;
    int targetX;
    int targetY;
    float speed;
    bool leftDiag;
    float dx;
    float dy;
    Action callback;
    int startTimeStamp;

    LevelScene scene;

    public GemFallProcessor(GemData gem, GemView view, int targetX, int targetY, float delay, Action callback, LevelScene scene)
    {
        // The delay is scaled by 1000 and added to the current timestamp; Update treats a positive
        // value as "still waiting" and clears it to zero once that time is reached.
        startTimeStamp = PFExtensions.PFExtension.GetTimestamp() + (int)(delay * 1000);
        this.gem = gem;
        this.view = view;
        this.targetX = targetX;
        // The target row comes in pointing down and is negated to match the view's local y axis.
        this.targetY = -targetY;
        this.callback = callback;
        // Each fall starts from the speed the gem kept after its last landing, capped at maxSpeed.
        speed = Mathf.Min(gem.fallSpeed, maxSpeed);
        dx = view.transform.localPosition.x;
        dy = view.transform.localPosition.y;
        // Fixes the horizontal direction once, from the starting x.
        leftDiag = this.targetX < dx;
        this.scene = scene;
    }

    public void Start()
    {
        scene.AddGemProcess(Update);
    }

    public static void InitFallParameters(float acceleration, float maxSpeed, float maxDiagonalSpeed)
    {
        GemFallProcessor.acceleration = acceleration;
        GemFallProcessor.maxSpeed = maxSpeed;
        GemFallProcessor.maxDiagonalSpeed = maxDiagonalSpeed;
    }

    public bool Update()
    {
        if (startTimeStamp > 0)
        {
            if (PFExtensions.PFExtension.GetTimestamp() >= startTimeStamp)
                startTimeStamp = 0;
            else
                return false;
        }

        // Example: with fallSpeed 5, acceleration 2 and maxSpeed 20, speed goes 7, 9, 11 and so on
        // over frames, then holds at 20.
        if (speed < maxSpeed)
            speed = Mathf.Min(speed + acceleration, maxSpeed);

        if (dx != targetX)
        {
            // While still moving sideways the speed is capped at maxDiagonalSpeed. The lower value
            // carries over, and acceleration resumes from it once x reaches the target.
            speed = Mathf.Min(speed, maxDiagonalSpeed);
            dx += leftDiag ? -speed : speed;
            // Checks the view's position from the previous frame; once it has reached or passed
            // targetX, dx snaps to targetX and sideways motion stops.
            if (leftDiag && view.transform.localPosition.x <= targetX || !leftDiag && view.transform.localPosition.x >= targetX)
                dx = targetX;
        }

        dy -= speed;
        // Only y is cast to int; x keeps its fractional value.
        view.transform.localPosition = new Vector3(dx, (int)dy);

        if (dy <= targetY)
        {
            // Hands the final speed back to the gem so a later fall continues from it.
            gem.fallSpeed = speed;
            if (callback != null)
                callback();
            return true;
        }
        return false;
    }

}
