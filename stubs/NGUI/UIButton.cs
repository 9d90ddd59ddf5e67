// Stand-in for NGUI's UIWidgetContainer, UIButtonColor, UIButton, UIToggle, UIInput, UIProgressBar and UISlider: controls that hold state and fire EventDelegate lists.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    protected Color mDefaultColor;
    bool mInitDone;

    public virtual bool isEnabled { get => enabled; set => enabled = value; }

    UIWidget Target => (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>();

    void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        UIWidget w = Target;
        mDefaultColor = w != null ? w.color : Color.white;
    }

    protected virtual void Awake() { Init(); }

    public virtual void SetState(State state, bool instant)
    {
        Init();
        UIWidget w = Target;
        if (w == null) return;
        // Colours switch at once, ignoring instant; NGUI's UIButtonColor tweens to the state
        // colour and also reacts to OnHover, which this class does not handle.
        switch (state)
        {
            case State.Hover: w.color = hover; break;
            case State.Pressed: w.color = pressed; break;
            case State.Disabled: w.color = disabledColor; break;
            default: w.color = mDefaultColor; break;
        }
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    bool mIsEnabled = true;

    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            return c != null ? c.enabled : mIsEnabled;
        }
        set
        {
            mIsEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); } finally { current = null; }
    }
}

public class UIToggle : UIWidgetContainer
{
    public static UIToggle current;
    public bool startsActive;
    public UIWidget activeSprite;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mIsActive = true, mStarted;

    public bool value
    {
        get => mStarted ? mIsActive : startsActive;
        set { if (!mStarted) startsActive = value; else Set(value, true); }
    }

    void Start()
    {
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive, false);
    }

    void OnClick() { if (enabled) value = !value; }

    void Set(bool state, bool notify)
    {
        if (mIsActive == state) return;
        mIsActive = state;
        // The sprite's alpha snaps and there are no toggle groups; NGUI's UIToggle fades the
        // sprite and switches off grouped toggles.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (!notify) return;
        UIToggle prev = current;
        current = this;
        try { EventDelegate.Execute(onChange); } finally { current = prev; }
    }

    public override string DescribeForDump() => "toggle " + (value ? "on" : "off");
}

public class UIInput : UIWidgetContainer
{
    public static UIInput current;
    public static UIInput selection;
    public UILabel label;
    public string defaultText = "";
    public bool selectAllTextOnFocus = true;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    string mValue = "";

    static UIInput() { FrameLoop.Resetting += () => selection = null; }

    public string value
    {
        get => mValue;
        set
        {
            value = value ?? "";
            if (mValue == value) { UpdateLabel(); return; }
            mValue = value;
            UpdateLabel();
            Fire(onChange);
        }
    }

    public bool isSelected { get => selection == this; set { if (value) selection = this; else if (selection == this) selection = null; } }

    void Start() { UpdateLabel(); }

    void UpdateLabel()
    {
        if (label != null) label.text = string.IsNullOrEmpty(mValue) && !isSelected ? defaultText : mValue;
    }

    /// <summary>
    /// Selecting reads no keyboard here, so text changes only through value; NGUI's UIInput takes
    /// typed text while selected.
    /// </summary>
    void OnClick() { isSelected = true; UpdateLabel(); }

    void Fire(List<EventDelegate> list)
    {
        UIInput prev = current;
        current = this;
        try { EventDelegate.Execute(list); } finally { current = prev; }
    }

    public override string DescribeForDump() => "input \"" + mValue + "\"";
}

public class UIProgressBar : UIWidgetContainer
{
    public static UIProgressBar current;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get => mValue;
        set
        {
            float v = Mathf.Clamp01(value);
            if (Mathf.Approximately(v, mValue)) return;
            mValue = v;
            UIProgressBar prev = current;
            current = this;
            try { EventDelegate.Execute(onChange); } finally { current = prev; }
        }
    }

    public override string DescribeForDump() => $"progress {mValue:0.##}";
}

/// <summary>
/// There is no drag or key handling here, so the value changes only from code; NGUI's UISlider
/// follows the pointer.
/// </summary>
public class UISlider : UIProgressBar { }
