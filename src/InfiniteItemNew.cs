/*
 * Pooled list row driven by InfiniteListPopulatorNew, which sets its pool slot, data index and
 * owner. Load forwards each data object to the assigned loadProcess callback and does nothing when
 * no callback is set.
 */
using UnityEngine;
using System;

public class InfiniteItemNew : MonoBehaviour
{
    public GameObject panel;

    public InfiniteListPopulatorNew listPopulator = null;
    public SpringPanel springPanel = null;

    public int itemNumber = 0;
    public int itemDataIndex = 0;

    public Action<object> loadProcess;

    private bool isVisible = true;

    void Awake()
    {
        transform.localScale = Vector3.one;
    }
    void Start()
    {
    }

    void Update()
    {
    }

    void OnClick()
    {
    }

    public void Load(object data)
    {
        if (loadProcess != null)
            loadProcess(data);
    }

    public bool VerifyVisibility()
    {
        return true;
    }

    /// <summary>
    /// Both indexes are set to the pool position; InfiniteListPopulatorNew.Reset then overwrites
    /// itemDataIndex with startIndex plus that position when data exists.
    /// </summary>
    public void Reset(int indexInPool)
    {
        itemNumber = indexInPool;
        itemDataIndex = indexInPool;
    }

    public void LateReset()
    {
    }

    public void CheckVisibilty()
    {
    }
}
