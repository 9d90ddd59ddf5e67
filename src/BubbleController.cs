/*
 * Tracks how many layers cover a bubbled gem and shows that count on a label. Init sets the count,
 * each Hit lowers it, and once it drops below one Kill turns the gem into a simple item and spawns
 * a burst effect. GetSaveData captures the count so Init can restore it later.
 */
using UnityEngine;
using TMPro;

public class BubbleController : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro _counterLabel;

    [SerializeField]
    private GameObject burstPref;

    private GemView _gemView;
    private int _layerCount = 1;

    /// <summary>
    /// needChange of -1 means no explicit count: saved data wins if present, otherwise the level's
    /// default bubble layer count is used.
    /// </summary>
    public void Init(GemView gemView, BubbleSaveData saveData, int needChange = -1)
    {
        _gemView = gemView;

        if (needChange == -1)
            _layerCount = saveData != null ? saveData.currentLayerCount : PlayPanel.instance.level.levelLib.bubbleLayerCount;
        else _layerCount = needChange;

        UpdateLabelCounter();
    }
    
    public void Hit(bool isMatchHit = false)
	{
		// The decrement comes from Controls, with a separate value for match hits. For example, a
		// count of 2 with a decrement of 1 becomes 1, and the next hit makes it 0, which kills the
		// bubble.
		_layerCount -= LayerDecrementValue(isMatchHit);

		// Kill returns early, so the label is not refreshed for a count below one.
		if(_layerCount < 1)
		{
			Kill();
			return;
		}

		UpdateLabelCounter();
	}

    public int GetCol()
    {
        return _layerCount;
    }
    
	public void Kill()
	{
        // Without a GemView from Init there is no gem to transform, so nothing happens.
        if (_gemView == null)
            return;

        PlayPanel.instance.TransformGem(_gemView.gem, GemLibrary.instance.simpleItem, false);

		// The gem's link to this controller is cleared after it is transformed to a simple item.
		_gemView.gem.bubbleController = null;

		DoBurstAnim();
        PlayPanel.instance.level.IncreaseCurrentBurstBubbleCount(1);
    }

    public BubbleSaveData GetSaveData()
    {
        return new BubbleSaveData(_layerCount);
    }
    

    private void UpdateLabelCounter()
	{
		_counterLabel.gameObject.SetActive(_layerCount > 0);
		_counterLabel.text = _layerCount.ToString();
	}

	private int LayerDecrementValue(bool isMatchHit)
	{
		return isMatchHit ? Controls.instance.bubbleLayerDecrementValueByMatch : Controls.instance.bubbleLayerDecrementValue;
    }

	private void DoBurstAnim()
	{
		Instantiate(burstPref, transform.position, Quaternion.identity);
	}
}

public class BubbleSaveData
{
    public int currentLayerCount;

    public BubbleSaveData(int layerCount)
    {
        currentLayerCount = layerCount;
    }
}
