/*
 * Shows a short pre-level goals popup. Load stores the level and an optional callback, fills a
 * grid with one item for the score target plus one item per level condition, and opens the window
 * two frames later. Start makes any press on the window close it, and it also schedules a close
 * after two seconds. When the window closes, OnClosed resumes the play panel and fires the stored
 * callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrestartLevelWindowController : WindowController
{
  [SerializeField]
  private GameObject goalsContent;
  [SerializeField]
  private GameObject conditionItemPrefab;

  [SerializeField]
  private LevelData level;
  /// <summary>
  /// Invoked from OnClosed and then cleared, so a second close cannot run it again.
  /// </summary>
  private Action callback;

  private UILabel conditionLabel;

  protected override void Start()
  {
    base.Start();
    UIEventListener.Get(gameObject).onPress += OnCloseClick;

    this.Invoke(2f, () =>
    {
      Close(false, true);
    });
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
  }

  public void Load(LevelData level, Action callback = null)
  {
    this.level = level;
    this.callback = callback;

    LoadConditions();
    // The condition items are created synchronously in LoadConditions; the coroutine only delays
    // Open.
    StartCoroutine(LoadCoroutine());
  }

  private void LoadConditions()
  {
    LoadScoreCondition();
    LoadMainCondition();
    RepositionConditions();
  }

  private void LoadScoreCondition()
  {
    // The first grading point becomes the score label; e.g. gradingPoints {1000, 2000, 3000} shows
    // "1000".
    string score = level.levelLib.gradingPoints[0].ToString();
    if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
    {
      CreateCondition(true, "ico_star_full_74x74", score, 0);
    }
    else
    {
      CreateCondition(true, "ico_star_full_74x74", score, 0);
    }
  }

  private void LoadMainCondition()
  {
    string spriteName = string.Empty;
    string labelText = string.Empty;
    // Condition items get x = 130, 260, 390 and so on, one step of 130 per condition, before the
    // grid repositions them.
    float x = 130;
    int count = 0;
    foreach (BaseLevelCondition condition in level.levelLib.conditions.allConditions)
    {
      spriteName = condition.SpriteName;
      // The count shown depends on the condition type: type 8 shows comboCount, type 14 shows the
      // level's IvyGoalCount, and every other type shows GetTotalCount().
      if (condition.type == 8)
      {
        //type 8: Combo
        ComboLevelCondition cc = (ComboLevelCondition) condition;
        labelText = cc.comboCount.ToString();
      }
      else if (condition.type == 14)
      {
        labelText = level.IvyGoalCount.ToString();
      }
      else
      {
        labelText = condition.GetTotalCount().ToString();
      }
      
      CreateCondition(false, spriteName, labelText, x);

      x += 130f;
      count++;
    }
  }

  private void RepositionConditions()
  {
    goalsContent.GetComponent<UIGrid>().Reposition();
  }

  private void CreateCondition(bool isScore, string spriteName, string labelText, float x)
  {
    // Each call adds a new prefab instance under goalsContent, so items accumulate for every
    // condition created.
    GameObject item = NGUITools.AddChild(goalsContent, conditionItemPrefab);
    UISprite sprite = item.transform.Find("Sprite").GetComponent<UISprite>();
    UILabel label = item.transform.Find("Label").GetComponent<UILabel>();
    UILabel scoreLabel = item.transform.Find("StarsLabel").GetComponent<UILabel>();
    sprite.spriteName = spriteName;
    // The score item writes into StarsLabel and the others into Label; SetLabel activates only the
    // label chosen here.
    SetLabel(isScore ? scoreLabel : label, labelText);
    item.transform.localPosition = new Vector3(x, 0, 0);

    // After all items are built, conditionLabel refers to the Label of the last created item,
    // which is the one UpdateOrientation resizes.
    conditionLabel = label;
  }

  private void SetLabel(UILabel label, string labelText)
  {
    label.gameObject.SetActive(true);
    label.text = labelText;
  }

  private System.Collections.IEnumerator LoadCoroutine()
  {
    // With two end-of-frame waits, Open runs two frames after Load returns.
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    Open();
  }

  void UpdateOrientation(ScreenOrientation newOrientation)
  {
    if (newOrientation == ScreenOrientation.Portrait || newOrientation == ScreenOrientation.PortraitUpsideDown)
    {
      conditionLabel.fontSize = 30;
    }
    else
    {
      conditionLabel.fontSize = 45;
    }
  }

  private void ResizeBackground()
  {
    Transform anchor = GetBody().transform.Find("Right - Anchor");
    var bounds = NGUIMath.CalculateRelativeWidgetBounds(anchor);
    Vector3 temp = bounds.size;
    int bodyHeight = (int)temp.y;

    // The background height is the anchor's content height plus 50, divided by the background's y
    // scale; e.g. a height of 300 with scale 2 gives (300 + 50) / 2 = 175.
    background.height = (int)((bodyHeight + 50) / background.transform.localScale.y);
  }

  protected void OnCloseClick(GameObject btn, bool isPressed)
  {
    if (isPressed)
    {
      Close(false, true);
    }
  }

  protected override void OnClosed()
  {
    base.OnClosed();
    PlayPanel.instance.Resume();
    // Resume runs before the callback, so the callback sees the play panel already resumed.
    if (callback != null) { callback(); callback = null; }
  }
}
