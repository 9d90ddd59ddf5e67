// Stand-in for uGUI (UnityEngine.UI: Graphic, Image, Text, Selectable, Button, Toggle, ScrollRect, GridLayoutGroup): state the code sets and reads; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour { }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        // Shown instead of sprite while set.
        public Sprite overrideSprite { get => overrideSpr ?? sprite; set => overrideSpr = value; }
        Sprite overrideSpr;
        public override string DescribeForDump() => enabled && overrideSprite != null ? "image " + overrideSprite.name : null;
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public override string DescribeForDump() => enabled ? "text \"" + text + "\"" : null;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [System.Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        // The click that UICamera sends, from the start's click or the pointer.
        void OnClick() { if (interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable
    {
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        bool on;
        // Setting a new value tells the listeners, as a click would.
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(on); }
        }
        void OnClick() { if (interactable) isOn = !isOn; }
        public override string DescribeForDump() => "toggle " + (on ? "on" : "off") + (interactable ? "" : " (disabled)");
    }

    public class ScrollRect : UIBehaviour { }

    public abstract class LayoutGroup : UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public int constraintCount { get; set; } = 2;
    }
}
