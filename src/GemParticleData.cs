/*
 * Animates one sprite piece flying off a gem. Load gives it a random sideways and upward speed
 * with gravity and horizontal drag. Each Process call moves it one step and fades it, and after
 * the timeout it passes the sprite and its starting position to onDone.
 */
using System;
using PFExtensions;
using UnityEngine;

public class GemParticleData
{
    private Action<tk2dSprite, int, int, GemParticleData> onDone;
    private int origX;
    private int origY;
    private int timeout;

    public GemParticleData()
    {
    }

    public tk2dSprite sp { get; private set; }
    public float speedX { get; private set; }
    public float speedY { get; private set; }
    public float accX { get; private set; }
    public float accY { get; private set; }
    public float startX { get; private set; }
    public float startY { get; private set; }
    public float dx { get; private set; }
    public float dy { get; private set; }

    public void Load(tk2dSprite sp, Action<tk2dSprite, int, int, GemParticleData> onDone)
    {
        this.sp = sp;
        this.onDone = onDone;

        this.origX = (int)sp.transform.localPosition.x;
        this.origY = (int)sp.transform.localPosition.y;

        // Integer Random.Range excludes its maximum, so speedX is -30 to 29 and speedY is -20 to
        // -1; a negative speedY moves the sprite up, because it is drawn at startY - dy.
        this.speedX = UnityEngine.Random.Range(-30, 30);
        this.speedY = UnityEngine.Random.Range(-20, 0);
        this.accY = 3;
        this.accX = this.speedX > 0 ? -2 : 2;

        this.startX = this.origX;
        this.startY = this.origY;
        dx = 0;
        dy = 0;
        timeout = 15;
    }

    public bool Process()
    {
        if (this.sp == null)
        {
            return false;
        }

        if (speedX != 0)
        {
            speedX += accX;
        }
        // Stops the sideways motion once drag would reverse it: speedX 3 with accX -2 gives 1,
        // then -1, which is set to 0.
        if ((accX < 0 && speedX < 0) || (accX > 0 && speedX > 0))
        {
            speedX = 0;
        }

        speedY += accY;
        dx += speedX;
        dy += speedY;
        sp.transform.localPosition = new Vector3(startX + dx, startY - dy, -5);

        // Fifteen steps each lower alpha by 0.05, 0.75 in all; the sixteenth call finishes.
        if (timeout > 0)
        {
            timeout--;
            sp.color = new Color(sp.color.r, sp.color.g, sp.color.b, sp.color.a - 0.05f);
        }
        else
        {
            onDone(sp, origX, origY, this);
            // With sp cleared, later calls return false without moving anything.
            this.sp = null;
            return true;
        }

        return false;
    }
}
