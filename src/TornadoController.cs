/*
 * Runs a tornado centred on one cell. Counters decide which turns it acts on. An action rotates
 * the gems and quicksand tiles of the movable neighbours one step around the centre. The animation
 * has three phases chained by callbacks: each piece moves onto a common radius, then rotates along
 * the circle, then slides onto its target. gemAnimEnd counts finished pieces against gemTotalCount
 * in each phase. Gem and quicksand data are reassigned only after the last piece finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TornadoController
{
	/// <summary>
	/// Turns counted since the last action once the delay is over; reset to 0 after each rotation.
	/// </summary>
	int tornadoPeriodCounter;
	/// <summary>
	/// Turns left before the first action; it counts down to -1 and stays there for the periodic
	/// phase.
	/// </summary>
	int tornadoDelayCounter;

	List<CellData> cellNeighborsList = new List<CellData>();
	List<GemData> gemNeighborsList = new List<GemData>();
	List<CellData> newCellOrderList = new List<CellData>();
	List<Vector3> newCellOrderPositionList = new List<Vector3>();
	List<CellData> tornadoQuicksandCellDataList;
	List<CellData> tornadoQuicksandCellDataNewOrderList;
	Vector3 centerPoint;
	CellData centerCell;
	CellView centerCellView;
	GemData firstGem;
	int gemTotalCount;
	/// <summary>
	/// Finished-piece counter shared by all three phases; it is reset to 0 before each next phase.
	/// </summary>
	int gemAnimEnd;
	Action OnRotationDoneCallback;

	public TornadoController(CellData centCell, Action onRotationDoneCallback)
	{
		this.OnRotationDoneCallback = onRotationDoneCallback;
		this.tornadoDelayCounter = PlayPanel.instance.level.levelLib.tornadoDelay;
		SetCenterCell(centCell);
	}

	public void SetCounters(int period, int delay)
	{
		tornadoPeriodCounter = period;
		tornadoDelayCounter = delay;
		UpdateCounterText();
	}

	public void SetCenterCell(CellData centCell)
	{
		centerCell = centCell;
		centerCellView = PlayPanel.instance.cellsLayer.cellViews[centCell];
		UpdateCounterText();
	}

	public int[] GetValuesForSave()
	{
		return new int[] { tornadoPeriodCounter, tornadoDelayCounter };
	}

	public void DoTornadoAction()
	{
		if (!CanMakeAction()) return;

		cellNeighborsList = new List<CellData>();
		gemNeighborsList = new List<GemData>();
		newCellOrderList = new List<CellData>();
		newCellOrderPositionList = new List<Vector3>();
		tornadoQuicksandCellDataList = new List<CellData>();
		tornadoQuicksandCellDataNewOrderList = new List<CellData>();

		centerPoint = centerCellView.transform.localPosition;

		// The neighbour order forms the ring: each movable neighbour's piece goes to the next one
		// in the list, and the last wraps to the first.
		List<CellData> neighbors = centerCell.GetNeighborsList(false);
		foreach (var cell in neighbors)
		{
			if (CanTornadoMoveCell(cell))
			{
				cellNeighborsList.Add(cell);
				if (cell.gem != null)
					gemNeighborsList.Add(cell.gem);
			}
		}
		gemTotalCount = cellNeighborsList.Count;
		// With one piece the animation still runs and returns that piece to its own cell.
		if (gemTotalCount <= 1)
		{
			PlayPanel.instance.RemoveInteractionLock("unknown");
			tornadoPeriodCounter = 0;
		}
		if (gemTotalCount == 0) return;
		gemAnimEnd = 0;

		//get first gem
		firstGem = cellNeighborsList[0].gem;

		//form list to move
		for (int i = 1; i < cellNeighborsList.Count; i++)
		{
			// Target i is the position of cell i+1, with z zeroed, so entry i is where the piece
			// of cellNeighborsList[i] ends up.
			newCellOrderList.Add(cellNeighborsList[i]);
			Vector3 gemPos = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[i]].transform.localPosition;
			gemPos.z = 0;
			newCellOrderPositionList.Add(gemPos);
		}
		newCellOrderList.Add(cellNeighborsList[0]);
		Vector3 fGemPos = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[0]].transform.localPosition;
		fGemPos.z = 0;
		newCellOrderPositionList.Add(fGemPos);

		// Pieces go to gem layer 1 for the animation and back to layer 0 when it ends.
		PlayPanel.instance.gemsLayer.TransferGemsToLayer(gemNeighborsList, 1);

		MoveCellsToCirclePosition();
	}

	string FormTornadoCounterText()
	{
		string resultText = string.Empty;
		int count = 0;
		// The delay has priority. After it, the label shows the turns left in the period: period 5
		// with counter 2 gives 3.
		if (tornadoDelayCounter > 0)
		{
			count = tornadoDelayCounter;
		}
		else if (tornadoPeriodCounter < PlayPanel.instance.level.levelLib.tornadoPeriod)
		{
			count = PlayPanel.instance.level.levelLib.tornadoPeriod - tornadoPeriodCounter;
		}

		// A count of 1 is hidden in the period phase but shown when the delay has one turn left; 0
		// gives an empty label.
		if (count > 1 || tornadoDelayCounter == 1)
		{
			resultText = count.ToString();
		}
		return resultText;
	}

	public void UpdateCounterText()
	{
		if (centerCellView != null)
		{
			centerCellView.SetTornadoCounterText(FormTornadoCounterText());
		}
	}

	public void UpdateCounters()
	{
		// With delay 2, one turn gives 1 and the next gives 0, the action turn. The turn after
		// that raises the period to 1 and sets delay to -1, and from then on only the period
		// grows.
		if (tornadoDelayCounter < 1)
			tornadoPeriodCounter++;
		if (tornadoDelayCounter >= 0)
			tornadoDelayCounter--;
	}

	//find average distance between centerPoint and cell position
	float FindAverageCellDistanceFromCenter(Vector3 centerPoint)
	{
		float resultDist = 0;
		// Returns the mean of the first target's distance and the first distance that differs from
		// it, or the shared distance when all are equal. For example, distances 1, 1, 1.41 give
		// 1.205.
		if (newCellOrderPositionList != null && newCellOrderPositionList.Count > 0)
		{
			float resultSmall = 0;
			float resultBig = 0;
			float startDist = (newCellOrderPositionList[0] - centerPoint).magnitude;
			resultDist = startDist;

			foreach (var pos in newCellOrderPositionList)
			{
				float dist = (pos - centerPoint).magnitude;
				if (dist > startDist)
				{
					resultBig = dist;
					resultSmall = startDist;
					break;
				}
				else if (dist < startDist)
				{
					resultSmall = dist;
					resultBig = startDist;
					break;
				}
			}

			if (resultSmall != 0 || resultBig != 0)
			{
				resultDist = (resultSmall + resultBig) / 2;
			}
		}
		return resultDist;
	}

	void ChangeGemsAndCells()
	{
		// Quicksand is removed from every source cell first and added back on the destinations
		// afterwards, so removing one tile cannot clear a tile that has just arrived.
		foreach (var cell in tornadoQuicksandCellDataList)
		{
			CellView cellView = PlayPanel.instance.cellsLayer.cellViews[cell];
			cellView.DeleteQuicksandSilently();
			cell.RemoveQuicksand();
			cellView.DestroySingleQuicksandSprite();
		}

		// Walking backward reads each cell's gem before that cell is overwritten; only cell 0's
		// gem is lost, which is why it was saved in firstGem.
		for (int i = newCellOrderList.Count - 1; i > 0; i--)
		{
			newCellOrderList[i].gem = cellNeighborsList[i].gem;
			if (newCellOrderList[i].gem != null)
			{
				newCellOrderList[i].gem.cell = newCellOrderList[i];
			}
		}

		newCellOrderList[0].gem = firstGem;
		if (newCellOrderList[0].gem != null)
		{
			newCellOrderList[0].gem.cell = newCellOrderList[0];
		}

		foreach (var cell in tornadoQuicksandCellDataNewOrderList)
		{
			PlayPanel.instance.cellsLayer.cellViews[cell].AddQuicksandSilently();
			cell.AddQuicksand();
		}
	}

	void AnimateTornadoCells()
	{
		for (int i = 0; i < cellNeighborsList.Count; i++)
		{
			Transform cellViewTransf = null;
			if (cellNeighborsList[i].gem != null)
			{
				cellViewTransf = GemsLayer.gemViews[cellNeighborsList[i].gem].transform;
			}
			else if (cellNeighborsList[i].hasQuicksand)
			{
				cellViewTransf = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[i]].GetSingleQuicksandSpriteTransform();
			}

			// A null transform still starts the coroutine, which just reports finished, so the
			// count can reach gemTotalCount.
			PlayPanel.instance.StartCoroutine(CellRotationCrtn(cellViewTransf, centerPoint, newCellOrderPositionList[i]));
		}
	}

	float AngleBetween(Vector3 fromVector, Vector3 toVector)
	{
		float angle = Vector3.Angle(fromVector, toVector);

		// Vector3.Angle is unsigned; a positive cross z turns it into 360 minus it, giving the
		// clockwise sweep, so 90 degrees counter-clockwise becomes 270.
		if (Vector3.Cross(fromVector, toVector).z > 0)
			angle = 360f - angle;

		return angle;
	}

	IEnumerator CellRotationCrtn(Transform viewTransf, Vector3 centerPoint, Vector3 destPosition)
	{
		if (viewTransf != null)
		{
			float targetAngle = AngleBetween(viewTransf.localPosition - centerPoint, destPosition - centerPoint);
			float totalAngle = 0f;
			while (totalAngle < targetAngle)
			{
				// Turns 140 degrees per second and may overshoot on the last frame; the next phase
				// slides pieces onto exact positions.
				float deltaAngle = 140f * Time.deltaTime;
				totalAngle += deltaAngle;

				RotateCellAroundPoint(viewTransf, deltaAngle * Mathf.Deg2Rad, centerPoint);

				yield return new WaitForEndOfFrame();
			}
		}

		CheckAllCellsFinishedRotation();
	}

	void CheckAllCellsFinishedRotation()
	{
		gemAnimEnd++;
		if (gemAnimEnd == gemTotalCount)
		{
			gemAnimEnd = 0;
			for (int i = 0; i < cellNeighborsList.Count; i++)
			{
				Transform cellViewTransf = null;
				if (cellNeighborsList[i].gem != null)
				{
					cellViewTransf = GemsLayer.gemViews[cellNeighborsList[i].gem].transform;
				}
				else if (cellNeighborsList[i].hasQuicksand)
				{
					cellViewTransf = PlayPanel.instance.cellsLayer.cellViews[cellNeighborsList[i]].GetSingleQuicksandSpriteTransform();
				}

				if (cellViewTransf != null)
					PlayPanel.instance.StartCoroutine(MoveCellViewToPointCrtn(cellViewTransf, newCellOrderPositionList[i], EndOfCellMovingFromCircle));
				else
					EndOfCellMovingFromCircle();
			}
		}
	}

	void MoveCellsToCirclePosition()
	{
		float cellDistFromCenter = FindAverageCellDistanceFromCenter(centerPoint);
		for (int i = 0; i < cellNeighborsList.Count; i++)
		{
			Transform cellViewTransf = null;
			CellData cell = cellNeighborsList[i];
			if (cell.gem != null)
			{
				cellViewTransf = GemsLayer.gemViews[cell.gem].transform;
			}
			else if (cell.hasQuicksand)
			{
				tornadoQuicksandCellDataList.Add(cell);
				tornadoQuicksandCellDataNewOrderList.Add(newCellOrderList[i]);
				cellViewTransf = PlayPanel.instance.cellsLayer.cellViews[cell].GetSingleQuicksandSpriteTransform();
			}

			if (cellViewTransf != null)
			{
				Vector3 cellPos = cellViewTransf.localPosition - centerPoint;
				float distToCenter = cellPos.magnitude;
				if (distToCenter != cellDistFromCenter)
				{
					// Rescales the offset to the common radius: a piece 1.41 from the centre with
					// radius 1.2 gives k about 1.175 and is pulled in to 1.2.
					float k = distToCenter / cellDistFromCenter;
					Vector3 ab = cellPos - cellPos / k;
					Vector3 pos = cellViewTransf.transform.localPosition - ab;
					PlayPanel.instance.StartCoroutine(MoveCellViewToPointCrtn(cellViewTransf, pos, EndOfCellMovingToCircle));
				}
				else
					EndOfCellMovingToCircle();
			}
			else
				EndOfCellMovingToCircle();
		}
	}

	IEnumerator MoveCellViewToPointCrtn(Transform gemViewTransf, Vector3 targetPoint, Action callback)
	{
		if (gemViewTransf != null)
		{
			Vector3 distVector = (targetPoint - gemViewTransf.localPosition);
			Vector3 dirVector = distVector.normalized;
			float dist = distVector.magnitude;

			float totalDist = 0;
			while (totalDist < dist)
			{
				totalDist += 120f * Time.deltaTime;
				gemViewTransf.localPosition += dirVector * 120f * Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			// Snaps to the target to remove the overshoot of the 120 units per second steps.
			gemViewTransf.localPosition = targetPoint;
		}
		if (callback != null) callback();
	}

	void EndOfCellMovingToCircle()
	{
		gemAnimEnd++;
		if (gemAnimEnd == gemTotalCount)
		{
			gemAnimEnd = 0;
			AnimateTornadoCells();
		}
	}

	void EndOfCellMovingFromCircle()
	{
		gemAnimEnd++;
		if (gemAnimEnd == gemTotalCount)
		{
			gemAnimEnd = 0;
			PlayPanel.instance.gemsLayer.TransferGemsToLayer(gemNeighborsList, 0);
			// Gem data swaps after the views are back on layer 0, and matches are checked on the
			// new layout.
			this.ChangeGemsAndCells();
			PlayPanel.instance.CheckMatches();
			PlayPanel.instance.CheckRuneReciever();

			tornadoPeriodCounter = 0;
			if (OnRotationDoneCallback != null)
				OnRotationDoneCallback();
		}
	}

	bool CanTornadoMoveCell(CellData cellData)
	{
		bool boolResult = (cellData != null && cellData.enabled && cellData.lockCount == 0 && !cellData.hasFetter && !cellData.hasTornado && !cellData.hasWhirl);
		if (boolResult && cellData.gem == null && !cellData.hasQuicksand) boolResult = false;
		return boolResult;
	}

	void RotateCellAroundPoint(Transform gemTrans, float angle, Vector3 centerPoint)
	{
		if (gemTrans != null)
		{
			// Rotates clockwise by angle radians about centerPoint in the xy plane and keeps z.
			float X = centerPoint.x + (gemTrans.localPosition.x - centerPoint.x) * Mathf.Cos(angle) + (gemTrans.localPosition.y - centerPoint.y) * Mathf.Sin(angle);
			float Y = centerPoint.y + (gemTrans.localPosition.y - centerPoint.y) * Mathf.Cos(angle) - (gemTrans.localPosition.x - centerPoint.x) * Mathf.Sin(angle);
			Vector3 rotatedPoint = new Vector3(X, Y, gemTrans.localPosition.z);
			gemTrans.localPosition = rotatedPoint;
		}
	}

	public bool CanMakeAction()
	{
		// Acts on the turn the delay reaches exactly 0, then whenever the period counter equals
		// tornadoPeriod.
		bool result = (tornadoDelayCounter == 0 || (tornadoDelayCounter < 0 && tornadoPeriodCounter == PlayPanel.instance.level.levelLib.tornadoPeriod));
		return result;
	}
}
