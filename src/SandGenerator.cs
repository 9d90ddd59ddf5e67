/*
 * Turns a cell into a fixed sand source. The cell is marked as an untouchable, fettered mechanics
 * body with quicksand. One frame later any gem on the cell is cleaned up and the generator view is
 * spawned over the cell view.
 */
using UnityEngine;
using PFExtensions;

public class SandGenerator : MonoBehaviour
{
	private CellData cell;

	public void Load(CellData cell)
    {
		this.cell = cell;
		SetupCellData();
		SetupCellView();
	}

	private void SetupCellData()
    {
		cell.isMechanicsBody = true;
		cell.hasFetter = true;
		cell.elements.Add(CellElementLibrary.instance.fetterItem);
		cell.AddQuicksand();
		cell.isUntouchable = true;

		this.InvokeAfterWaitFrame(() =>
        {
			if(cell.gem != null)
			{
				cell.gem.Cleanup();
				cell.gem = null;
			}
		}, 1);

	}

	private void SetupCellView()
    {
        this.InvokeAfterWaitFrame(() =>
        {
            // Created at the cell view's world position and scale, then parented to PlayPanel,
            // which keeps the world position, and its local z is set to -30.
            GameObject sandGeneratorView = Instantiate(Resources.Load("SandGenerator"), PlayPanel.instance.cellsLayer.cellViews[cell].transform.position, Quaternion.identity) as GameObject;
            sandGeneratorView.transform.localScale = PlayPanel.instance.cellsLayer.cellViews[cell].transform.localScale;
            sandGeneratorView.transform.parent = PlayPanel.instance.transform;
            sandGeneratorView.transform.localPosition = new Vector3(sandGeneratorView.transform.localPosition.x, sandGeneratorView.transform.localPosition.y, -30);
        }, 1);
	}
}
