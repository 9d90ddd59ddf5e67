/*
 * Drives the view of one dirt cell: the dirt sprite's state, which border pieces show around it,
 * and its removal. SetInitialState must run first, since it stores the CellData that every later
 * call reads, and OnEnable fetches the border animators from borderGO. State changes step
 * stateIndex up or down and pick the sprite clip named after stateIndex plus one. Kill hides the
 * dirt and waits until no border piece is animating. It then destroys the object and lets any gem
 * in the cell react.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using PFExtensions;

public class DirtViewController : MonoBehaviour
{
    public GameObject backgroundGO, borderGO;
    public tk2dSpriteAnimator viewSpriteAnimator;
    tk2dSpriteAnimator[] borderAnimators;

    CellData cellData;
    /// <summary>
    /// stateIndex is the current dirt state; zero is the last layer, and SetState ignores any value
    /// below zero.
    /// </summary>
    int stateNum, stateIndex, ID = 32;
    List<int> sides = new List<int>();

    public void SetInitialState(int itemId, CellData cellData)
    {
        this.cellData = cellData;

        // The item id is offset by ID, so an id equal to ID gives state zero.
        stateNum = itemId - ID;
        SetState(stateNum, true);
    }

    void FindBorderSides()
    {
        sides.Clear();
        // Only the even neighbor indices are tested below, and a missing neighbor counts the same
        // as one without dirt.
        List<CellData> cells = cellData.GetNeighborsList(false);
        if (cells[0] == null || !cells[0].HasDirt) {
            sides.Add(0);
        }
        if (cells[2] == null || !cells[2].HasDirt) {
            sides.Add(2);
        }
        if (cells[4] == null || !cells[4].HasDirt) {
            sides.Add(4);
        }
        if (cells[6] == null || !cells[6].HasDirt) {
			sides.Add(6);
        }

        // An odd index is added only when both even sides next to it are open, so with 0 and 2
        // open the list becomes 0, 2, 1.
        if (sides.Contains(0) && sides.Contains(2)) {
            sides.Add(1);
        }
        if (sides.Contains(2) && sides.Contains(4)) {
            sides.Add(3);
        }
        if (sides.Contains(4) && sides.Contains(6)) {
            sides.Add(5);
        }
        if (sides.Contains(6) && sides.Contains(0)) {
            sides.Add(7);
        }
    }

    public void ShowBorder(bool bSilently = false) {
        FindBorderSides();

		// Border animator i stands for side i, so the child order under borderGO has to match the
		// side numbering.
		for (int i = 0; i < borderAnimators.Length; i++) {
			SetBorderStatus(i, sides.Contains(i), bSilently);
		}
    }

    public void HideBorder(bool bSilently = false)
    {
        for (int i = 0; i < borderAnimators.Length; i++)
        {
            SetBorderStatus(i, false, bSilently);
        }
    }

    void SetBorderStatus(int index, bool isActive, bool bSilently = false)
    {
        if (isActive) {
			borderAnimators[index].SetFrame(0);
            borderAnimators[index].gameObject.SetActive(true);
        } else if (borderAnimators[index].gameObject.activeInHierarchy) {
            if (bSilently) {
                borderAnimators[index].gameObject.SetActive(false);
            } else {
                borderAnimators[index].Play();
                StartCoroutine(WaitAnimDone(borderAnimators[index]));
            }
        }
    }

	void SetState(int stateNum, bool bSilently = false)
	{
		stateIndex = stateNum;
		if (stateIndex >= 0) {
            if (bSilently) {
                // When silent, state zero just hides the sprite, and other states jump to frame
                // 1000 of their clip instead of animating.
                if (stateIndex == 0) {
                    viewSpriteAnimator.gameObject.SetActive(false);
                } else {
                    viewSpriteAnimator.Play((stateIndex+1).ToString());
                    viewSpriteAnimator.PlayFromFrame(1000);
                }
            } else {
                // Clip names are the state plus one, so state 2 plays clip "3"; reaching state
                // zero also hides the sprite after its clip ends.
                viewSpriteAnimator.Play((stateIndex + 1).ToString());
                if (stateIndex == 0) {
				    StartCoroutine(WaitAnimDone(viewSpriteAnimator));
                }
            }
		}
	}

	public void SetPrevState()
	{
		SetState(stateIndex - 1);
	}

	public void SetNextState()
	{
		SetState(stateIndex + 1);
	}

	IEnumerator WaitAnimDone(tk2dSpriteAnimator anmtr, Action callback = null)
	{
		if (anmtr != null) {
            while (anmtr.Playing) {
                yield return null;
            }
		}

		anmtr.gameObject.SetActive(false);

		if (callback != null) {
			callback();
		}
	}

    public void Kill(Action callback = null) {

        PlayPanel.instance.ShowSnitchGenerator(cellData);

        viewSpriteAnimator.gameObject.SetActive(false);
        backgroundGO.SetActive(false);
        HideBorder();

        // Destroy takes effect only at the end of the frame, so the calls after it in this lambda
        // still run.
        Action afterAnimation = () =>
        {
            Destroy(gameObject);

            SwitchOnBombTimer();

            if (callback != null) {
	            callback();
	        }
        };

        StartCoroutine(WaitAllFallAnimDone(afterAnimation));
    }

    void SwitchOnBombTimer() {
		if (cellData.gem != null && GemsLayer.gemViews != null) {

			GemView gemView = null;
			// The bomb timer and the single match check apply only when the cell's gem has a
			// registered view.
			if (GemsLayer.gemViews.ContainsKey(cellData.gem)) {
				gemView = GemsLayer.gemViews[cellData.gem];
				gemView.SetBombTimerVisibility();
				PlayPanel.instance.CheckSingleMatch(cellData);
			}
        }
    }

    IEnumerator WaitAllFallAnimDone(Action callback)
    {
        // With no border animators the callback runs at once; otherwise this polls once per frame
        // until no active border piece is playing.
        if (borderAnimators.Length > 0) {
			bool isPlaying = true;
			while (isPlaying) {
				isPlaying = false;
				foreach (tk2dSpriteAnimator anmtr in borderAnimators) {
					if (anmtr.gameObject.activeInHierarchy && anmtr.Playing) {
						isPlaying = true;
						break;
					}
				}
				yield return null;
			}
		}

        callback();
    }

	void OnEnable () {
        // Refetched on every enable, so the indices follow the current children of borderGO.
        borderAnimators = borderGO.GetComponentsInChildren<tk2dSpriteAnimator>();
	}
}
