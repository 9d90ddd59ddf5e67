/*
 * Tutorial help window that shows the localized text for a scenario step and calls back into the
 * tutorial flow. Load stores the callback, sets the text and opens the window; Start then runs the
 * stored callback, and OnClosed runs it again when the window closes. ChangeText swaps the text
 * and callback on an open window, so passing null also stops OnClosed from calling anything.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class TutorialHelpWindowController : WindowController
{
    [SerializeField] private GameObject closeBtn;
    [SerializeField] private UILabel description;
    [SerializeField] private UITexture texture;
    [SerializeField] private GameObject catPlace;
    [SerializeField] private GameObject tutorialCat;

    /// <summary>
    /// Set by SetParams and invoked from both Start and OnClosed.
    /// </summary>
    Action callback;

    /// <summary>
    /// Turns the hider off before base.Start runs, then fires the stored callback if there is one.
    /// </summary>
    protected override void Start()
    {
        showHider = false;
        base.Start();
        if (callback != null) {
            callback();   
        }
    }

    public void Load(int scenarioID, Action callback)
    {
        SetParams(scenarioID, callback);
        // For these language codes the label's vertical line spacing is set to 0.
        string language = Main.GetApplicationSystemLanguage();
        if (language == "ko" || language == "zh_s" || language == "zh_tr" || language == "jp")
        {
            description.spacingY = 0;
        }

        Open(false);
    }

    public void ChangeText(int scenarioID, Action callback, int stepOfScenario)
    {
        SetParams(scenarioID, callback, stepOfScenario);
    }

    /// <summary>
    /// Resolves the scenario kind from the ID and builds the text key from the scenario number and
    /// stepOfScenario + 1. Step 0 of BOMB gives window-tutorial-message-lvl3-01 and step 2 gives
    /// -03; step 9 would give -010, since the number is appended after a fixed 0. Unknown IDs
    /// resolve to INTRODUCE and leave the text unchanged.
    /// </summary>
    private void SetParams(int scenarioID, Action callback, int stepOfScenario = 0)
    {
        this.callback = callback;
        TutorialController.Scenarios scenario = TutorialController.instance.GetScenarioByLevelID(scenarioID);
        switch (scenario)
        {
            case TutorialController.Scenarios.INTRODUCE:
                {
                    break;
                }

            case TutorialController.Scenarios.MATCH3:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl1-0" + (stepOfScenario +1), null);
                    break;
                }

            case TutorialController.Scenarios.POLOSATIK:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl2-0" + (stepOfScenario +1), null);
                    break;
                }

            case TutorialController.Scenarios.BOMB:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl3-0" + (stepOfScenario + 1), null);
                    break;
                }

            case TutorialController.Scenarios.C_BOMB:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl4-0" + (stepOfScenario + 1), null);
                    break;
                }

            case TutorialController.Scenarios.SPECIAL_UNION:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl5-0" + (stepOfScenario + 1), null);
                    break;
                }

            case TutorialController.Scenarios.SHELL:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl6-0" + (stepOfScenario + 1), null);
                    break;
                }

            case TutorialController.Scenarios.BOOST_WHIP:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl7-0" + (stepOfScenario + 1), null);
                    break;
                }

            case TutorialController.Scenarios.RUNE:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-lvl8-0" + (stepOfScenario + 1), null);
                    break;
                }


            // The map text ignores the step; the window's first child is mirrored horizontally
            // (scale x -1.5) and moved to (600, 290).
            case TutorialController.Scenarios.MAP:
                {
                    description.text = LocaleManager.instance.GetItem("window-tutorial-message-map-01", null);
                    Transform tr = transform.GetChild(0).transform;
                    tr.localScale = new Vector3(-1.5f, 1.5f, 1.0f);
                    tr.localPosition = new Vector3(600.0f, 290.0f, tr.localPosition.z);
                    break;
                }
        }
    }

    public override void Hide()
    {
        base.Hide();
    }

    public override void Show()
    {
        base.Show();
    }

    /// <summary>
    /// Removes this window and, when showHider is set, the hider as well.
    /// </summary>
    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        WindowsManager.instance.RemoveOpenedWindow(this);

        if (showHider)
        {
            WindowsManager.instance.RemoveHider();
        }
    }

    /// <summary>
    /// Calls the stored callback after the base close handling.
    /// </summary>
    protected override void OnClosed()
    {
        base.OnClosed();
        if (callback != null) {
            callback();
        }
    }
}
