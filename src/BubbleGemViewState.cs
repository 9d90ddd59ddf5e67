/*
 * Wraps a simple gem in an instantiated bubble object: it shrinks the gem view, gives the gem a
 * bubble controller, and on Cleanup, Blow or TransformOut destroys the bubble and restores the
 * saved view and selection scales.
 */
using UnityEngine;

public class BubbleGemViewState : SimpleGemViewState
{
    private GameObject _bubble;
    private Vector3 _initialGemScale;
    private Vector3 _initialSelectionScale;
    
    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);
        SwitchSimpleToBubble();
    }

    public void TransformInFromSimple(GemView view, GemData gem)
    {
        Load(gem, view);
    }

    protected void SwitchSimpleToBubble()
    {
        _bubble = Object.Instantiate(BubblesManager.BubblePrefab);
        if (_bubble == null)
        {
            return;
        }
        _bubble.name = "Bubble";
        
        _initialGemScale = view.transform.localScale;
        _initialSelectionScale = view.GetSelectionTransform().localScale;
        // The view shrinks to 0.75 while the selection grows by 4/3 below, so the selection keeps
        // its size: 0.75 × 4/3 = 1.
        view.transform.localScale *= 0.75f;
        
        _bubble.transform.parent = view.transform;
        _bubble.transform.localPosition = Vector3.zero;
        view.GetSelectionTransform().localScale *= 4f / 3;

        // A column from an earlier controller carries over, otherwise -1; the saved bubble data is
        // passed to Init once and then cleared.
        var col = gem.bubbleController != null ? gem.bubbleController.GetCol() : -1;
        gem.bubbleController = _bubble.GetComponent<BubbleController>();
        gem.bubbleController.Init(view, gem.bubbleSaveData, col);
        gem.bubbleSaveData = null;
    }

    public override void Cleanup()
    {
        Clear();
        base.Cleanup();
    }

    public override void Blow()
    {
        Clear();
        base.Blow();
    }

    public override BaseGemViewState TransformOut()
    {
        Clear();
        return base.TransformOut();
    }

    private void Clear()
    {
        if (_bubble != null)
        {
            Object.Destroy(_bubble);
            _bubble = null;
        }
        
        view.transform.localScale = _initialGemScale;
        view.GetSelectionTransform().localScale = _initialSelectionScale;
    }
}
