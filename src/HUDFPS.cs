using UnityEngine;
using System.Collections;

public class HUDFPS : MonoBehaviour
{
	// It calculates frames/second over each update interval,
	// so the display does not keep changing wildly.
	//
	// It is also fairly accurate at very low FPS counts (<10).
	// We do this not by simply counting frames per interval, but
	// by accumulating FPS for each frame. This way we end up with
	// correct overall FPS even if the interval renders something like
	// 5.5 frames.

    float accum = 0; // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
    Color color = Color.white; // The color of the GUI, depending of the FPS ( R < 10, Y < 30, G >= 30 )
    string sFPS = string.Empty, sHeap = string.Empty, sMem = string.Empty;    // The fps formatted into a String.
    GUIStyle labelStyle;
    [System.NonSerialized]
    public Rect startRect = new Rect(10, 10, 130, 80);
    Rect labelRect;
    Rect heapLabelRect;
    Rect memLabelRect;
    Rect dragRect;
    [System.NonSerialized]
    public bool updateColor = true; // Do you want the color to change if the FPS gets low
    [System.NonSerialized]
    public float frequency = 0.5f; // The update frequency of the fps
	
	/// <summary>
	/// Kept across scene loads and deactivated in non-debug builds.
	/// </summary>
	void Awake()
	{
		DontDestroyOnLoad(this.gameObject);

		if(!Debug.isDebugBuild)
			this.gameObject.SetActive(false);

		// The three labels are stacked at y -20, 0 and 20 inside the window.
		this.labelRect = new Rect(0, -20, this.startRect.width, this.startRect.height);
		this.heapLabelRect = new Rect(0, 0, this.startRect.width, this.startRect.height);
		this.memLabelRect = new Rect(0, 20, this.startRect.width, this.startRect.height);
		this.dragRect = new Rect(0, 0, Screen.width, Screen.height);
	}

	void Start()
	{
		StartCoroutine(FPS());
	}

    void Update()
    {
        // Each frame adds its own FPS scaled by timeScale, e.g. deltaTime 0.02 at scale 1 adds 50.
        // Paused time (scale 0) adds nothing.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;
    }

    IEnumerator FPS()
    {
        for (; ; )
        {
            // Update the FPS
            float fps = accum / frames;
            // Clamp(1, 0, 10) is 1, so the format is "f1", e.g. "59.8 FPS".
            sFPS = fps.ToString("f" + Mathf.Clamp(1, 0, 10)) + " FPS";

            // 30 and above is green, above 10 is yellow, and exactly 10 is red.
            color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.yellow : Color.red);

            accum = 0.0F;
            frames = 0;

            // Bytes are converted to MB with three decimals, e.g. 3145728 gives "Heap: 3.000Mb".
            sHeap = "Heap: " + (System.GC.GetTotalMemory(false) / 1024f / 1024f).ToString("f" + Mathf.Clamp(3, 0, 10)) + "Mb";
            
            // WaitForSeconds uses scaled time, so each sample covers frequency seconds of game
            // time.
            yield return new WaitForSeconds(frequency);
        }
    }

    void OnGUI()
	{
	    // Built inside OnGUI because GUI.skin can only be read there.
	    if (labelStyle == null)
        {
        	labelStyle = new GUIStyle(GUI.skin.label);
        	labelStyle.normal.textColor = Color.white;
        	labelStyle.alignment = TextAnchor.MiddleCenter;
		}

        // Draw the window
		GUI.color = updateColor ? color : Color.white;

      // The returned rect is stored back so that a drag persists between frames.
      startRect = GUI.Window(0, startRect, DoMyWindow, string.Empty);
	}
	// Makes the window draggable
	void DoMyWindow(int windowID)
	{
		GUI.Label(labelRect, sFPS, labelStyle);
		GUI.Label(heapLabelRect, sHeap, labelStyle);
		GUI.Label(memLabelRect, sMem, labelStyle);

		// dragRect uses the screen size read in Awake, so any point in the window starts a drag.
		GUI.DragWindow(dragRect);
	}
}
