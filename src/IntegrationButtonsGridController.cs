/*
 * Fills a grid with one button for each integration id that is not already in the user's
 * integrations. Each button is tagged with its id, every created button is counted in the
 * integration statistics, and the grid is then re-laid out. A null or empty id list returns before
 * anything is created.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntegrationButtonsGridController : MonoBehaviour
{
    [SerializeField] private GameObject _gridItemPrefab;
    private UIGrid _grid;
	
    public void Initialize(List<string> integrationIds)
    {
        if (integrationIds == null || integrationIds.Count <= 0) { return; }

        SetGrid();
        
        for (int i = 0; i < integrationIds.Count; i++)
        {
            if(!UserData.instance.integrations.Contains(integrationIds[i]))
                CreateElement(integrationIds[i]);
        }

        _grid.Reposition();
    }

    private void SetGrid()
    {
        if (_grid == null)
        {
            _grid = GetComponent<UIGrid>();
        }
    }

    private void CreateElement(string integrationId)
    {
        var go = NGUITools.AddChild(gameObject, _gridItemPrefab);
        go.name = _gridItemPrefab.name + " " + integrationId;

        IntegrationButtonController icon = go.GetComponent<IntegrationButtonController>();
        if (icon != null)
        {
            icon.integrationTextId = integrationId;
        }

        // The counter goes up once per created button, not once per Initialize call.
        UserData.instance.integrationStatistics.integrationButtonShowCount++;
    }
	
}
