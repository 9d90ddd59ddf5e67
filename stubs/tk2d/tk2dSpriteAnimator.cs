// Stand-in for 2D Toolkit's sprite animation: tk2dSpriteAnimator, tk2dSpriteAnimation, tk2dSpriteAnimationClip and frames, played over game time.
// With no animation library (no art), a clip asked for by name is a blank clip without frames: it completes on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
}

public class tk2dSpriteAnimationClip
{
    /// <summary>
    /// Only Loop and Once exist in this stub. 2D Toolkit's clips also have the LoopSection,
    /// PingPong, RandomFrame, RandomLoop and Single modes.
    /// </summary>
    public enum WrapMode { Loop, Once }

    public string name = "";
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30f;
    public WrapMode wrapMode = WrapMode.Once;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    public tk2dSpriteAnimationClip GetClipByName(string name) => Array.Find(clips, c => c != null && c.name == name);
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library;
    public int DefaultClipId;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

    tk2dSpriteAnimationClip currentClip;
    float clipTime;
    int frame;
    bool playing;

    public bool Playing => playing;
    tk2dSpriteAnimationClip DefaultClip =>
        Library != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length ? Library.clips[DefaultClipId] : null;

    tk2dSpriteAnimationClip GetClip(string name) =>
        (Library != null ? Library.GetClipByName(name) : null) ?? new tk2dSpriteAnimationClip { name = name ?? "" };

    public void Play() { Play(currentClip ?? DefaultClip ?? GetClip("")); }
    public void Play(string name) { Play(GetClip(name)); }
    void Play(tk2dSpriteAnimationClip clip) { PlayFrom(clip, 0); }
    public void PlayFromFrame(int frame) { PlayFrom(currentClip ?? DefaultClip ?? GetClip(""), frame); }

    void PlayFrom(tk2dSpriteAnimationClip clip, int startFrame)
    {
        currentClip = clip;
        clipTime = clip.fps > 0f ? startFrame / clip.fps : 0f;
        playing = true;
        ShowFrame(startFrame);
    }

    public void Stop() { playing = false; }

    public void SetFrame(int currentFrame)
    {
        if (currentClip == null) currentClip = DefaultClip ?? GetClip("");
        clipTime = currentClip.fps > 0f ? currentFrame / currentClip.fps : 0f;
        ShowFrame(currentFrame);
    }

    void ShowFrame(int index)
    {
        int count = currentClip.frames.Length;
        frame = count == 0 ? 0 : Mathf.Clamp(index, 0, count - 1);
        if (count == 0) return;
        tk2dSpriteAnimationFrame f = currentClip.frames[frame];
        tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
        if (sprite != null && f != null) sprite.SetSprite(f.spriteCollection, f.spriteId);
    }

    void Update()
    {
        if (!playing || currentClip == null) return;
        clipTime += Time.deltaTime;
        int count = currentClip.frames.Length;
        int index = Mathf.FloorToInt(clipTime * currentClip.fps);
        if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop && count > 0) { ShowFrame(index % count); return; }
        if (index < count) { ShowFrame(index); return; }
        ShowFrame(count - 1);
        playing = false;
        AnimationCompleted?.Invoke(this, currentClip);
    }

    public override string DescribeForDump() => playing ? "playing " + currentClip.name : null;
}
