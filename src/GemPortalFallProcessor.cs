/*
 * Moves a gem's view through a portal. It first falls down out of the source cell, then reappears
 * one cell above the target cell and falls into it. The constructor takes the gem already assigned
 * to targetCell, and Start registers Update with the scene; a true result from Update marks the
 * end. Speed starts at the gem's fall speed capped at 20, grows by 2.5 each step, and is written
 * back to the gem at the end. Pause and Resume stop and restart the motion using timestamps.
 */
using System;
using PFExtensions;
using UnityEngine;

public class GemPortalFallProcessor
{
    private static float acceleration = 2.5f;
    private static float maxSpeed = 20;
    
    private GemData gem;
    private GemView view;
    private int targetY;
    private float speed;
    private float dy;
    private Action callback;
    private Action<CellData> colorTransformFunc;
    private int startTimeStamp = 0;
    private int pauseTimeStamp;
    private bool isOut;

    private CellData targetCell;
    private LevelScene scene;

    public GemPortalFallProcessor(CellData sourceCell, CellData targetCell, GemView view,
        Action<CellData> colorTransformFunc, Action callback, LevelScene scene) {
        this.targetCell = targetCell;
        gem = targetCell.gem;
        this.view = view;
        // The gem first falls one cell down, out through the source cell's bottom.
        targetY = -(sourceCell.row + 1) * PlayPanel.CELL_HEIGHT;
        this.colorTransformFunc = colorTransformFunc;
        this.callback = callback;
        this.speed = Mathf.Min(gem.fallSpeed, maxSpeed);
        this.dy = view.transform.localPosition.y;
        this.isOut = true;
        this.scene = scene;
    }

    public void Start() {
        scene.AddGemProcess(Update);
    }

    public bool Update() {
        // Any nonzero pause timestamp halts movement until Resume resets it to zero.
        if (pauseTimeStamp > 0) {
            return false;
        }

        if (startTimeStamp > 0)
        {
            if (PFExtensions.PFExtension.GetTimestamp() >= startTimeStamp)
            {
                startTimeStamp = 0;
            }
            else
            {
                return false;
            }
        }

        if (speed < maxSpeed) {
            speed = Mathf.Min(speed + acceleration, maxSpeed);
        }
        dy -= speed;
        view.transform.localPosition = new Vector3(view.transform.localPosition.x, Mathf.Max(dy, targetY));
        // Crossing the cell below the source ends the exit phase; the second crossing at the target
        // row ends the fall.
        if (dy <= targetY) {
            if (isOut == true) {
                targetY = -targetCell.row * PlayPanel.CELL_HEIGHT;
                // Jumps the view to the target column, one cell above the target row, so it enters
                // from above.
                view.transform.localPosition = new Vector3(targetCell.col * PlayPanel.CELL_WIDTH, targetY + PlayPanel.CELL_HEIGHT);
                dy = targetY + PlayPanel.CELL_HEIGHT;
                if (colorTransformFunc != null) {
                    colorTransformFunc(targetCell);
                }
                isOut = false;
            }
            else {
                // Stores the reached speed so a following fall continues at it.
                gem.fallSpeed = speed;
                if (callback != null) {
                    callback();
                }
                return true;
            }
        }

        return false;
    }

    public void Pause() {
        pauseTimeStamp = PFExtensions.PFExtension.GetTimestamp();
    }

    public void Resume() {
        if (this.startTimeStamp > 0)
        {
            this.startTimeStamp += (PFExtensions.PFExtension.GetTimestamp() - pauseTimeStamp);
        }
        pauseTimeStamp = 0;
    }
}
