/*
 * Handles the accept and cancel buttons on one row of a presents list and turns each press into a
 * network-checked accept or cancel of that row's virality item. On Start it finds its row
 * controller and the shared PresentsUI, hooks the buttons, and registers an action pair in
 * PresentsUI's get-all list for its orientation; OnDestroy removes that pair and rebuilds the
 * grid. Accepting asks for confirmation when the item drops lives and lives are full. ClickProcess
 * then applies the drop, records the notification id, decrements the user's virality count and
 * slides the row out before destroying it. PresentsUI.CurrentAction counts get-all rows so the
 * reward informer is shown only while it is zero.
 */
using System;
using UnityEngine;
using TALTETRA;

/// <summary>
/// Holds the two callbacks a row gives PresentsUI's get-all list: one that may prompt about full
/// lives and one that never prompts.
/// </summary>
public struct PresentsItemButtonsActions
{
    public System.Action acceptAction { get; private set; }
    public System.Action acceptWithoutAlertAction { get; private set; }


    public PresentsItemButtonsActions(Action accept, Action acceptWithoutAlert)
    {
        acceptAction = accept;
        acceptWithoutAlertAction = acceptWithoutAlert;
    }
}

public class PresentsItemButtonsController : MonoBehaviour
{
    [SerializeField]
    private bool isLandscape = false;

    [SerializeField]
    private GameObject acceptButton;
    [SerializeField]
    private GameObject cancelButton;

    private const float fadeTime = 0.15f;

    private GameObject windowViewGameObject;
    private PresentsItemController presentController;
    private PresentsUI presentsUI;

    private PresentsItemButtonsActions buttonsActions;
    /// <summary>
    /// Static, so it is shared by every row in both orientations; it keeps a get-all pass from
    /// opening one confirmation per row and is cleared inside the confirmation callback.
    /// </summary>
    private static bool alertIsShowing = false;

    void Start()
    {
        windowViewGameObject = transform.parent.gameObject;
        presentController = gameObject.GetComponentInParent<PresentsItemController>();
        presentsUI = FindObjectOfType<PresentsUI>();

        UIEventListener.Get(acceptButton).onClick += OnAcceptClick;
        // Cancel listens to press rather than click and acts only on the press-down event.
        UIEventListener.Get(cancelButton).onPress += OnCancelClick;

        Action accept = () =>
        {
            AcceptForGetAll();
        };

        Action acceptWithoutAlert = () =>
        {
            ClickProcess(false, false);
        };

        buttonsActions = new PresentsItemButtonsActions(accept, acceptWithoutAlert);
        // Registration lets a get-all button on PresentsUI run this row's actions together with
        // the other rows of the same orientation.
        presentsUI.AddGetAllActionInList(isLandscape, buttonsActions);
    }

    void OnAcceptClick(GameObject btn)
    {
        NetworkChecker.CheckConnection(Accept);
    }

    void OnCancelClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            NetworkChecker.CheckConnection(Cancel);
        }
    }

    private void Cancel()
    {
        presentsUI.cancelIds.Add(presentController.notificationID);
        Destroy(presentController.gameObject, fadeTime);

        // Cancelling also lowers the user's virality count, the same as accepting.
        DecreaseVirality();
    }

    private void Accept()
    {
        ViralityLibItem viralityItem = ViralityLibrary.instance.GetItem(presentController.viralityID);

        Action<bool> okCallback = delegate(bool isOK) {
            if(isOK)
                ClickProcess(false);
        };

        // Lives drop with lives already full needs confirmation; on OK the row goes through
        // ClickProcess with needDrop false, so it is accepted and removed but no drop is applied
        // and no reward informer shown.
        if (viralityItem.drops.GetLivesItem() != null && UserData.instance.life.isFull)
        {
            WindowsManager.instance.ShowConfirm(LocaleManager.instance.GetItem("gifts-lost-lives-title"), LocaleManager.instance.GetItem("gifts-lost-lives"), okCallback);
            return;
        }

        ClickProcess();
    }

    private void AcceptForGetAll()
    {
        ViralityLibItem viralityItem = ViralityLibrary.instance.GetItem(presentController.viralityID);

        Action<bool> okCallback = delegate (bool isOK) {
            // On OK every registered no-prompt action of this orientation runs, each calling
            // ClickProcess(false, false); the flag is cleared whether or not the user agreed.
            if (isOK)
                presentsUI.InvokeAcceptWithoutAlertActionsFromList(isLandscape);
            alertIsShowing = false;
        };

        if (viralityItem.drops.GetLivesItem() != null && UserData.instance.life.isFull)
        {
            if (!alertIsShowing)
            {
                WindowsManager.instance.ShowConfirm(LocaleManager.instance.GetItem("gifts-lost-lives-title"), LocaleManager.instance.GetItem("gifts-lost-lives"), okCallback);
                alertIsShowing = true;
            }
            return;
        }

        // No lives conflict, so this row's drop is applied as one step of a get-all pass.
        ClickProcess(true, true);
    }

    private void ClickProcess(bool needDrop = true, bool needOnceToAll = false)
    {
        ViralityLibItem viralityItem = ViralityLibrary.instance.GetItem(presentController.viralityID);
        Debug.Log("Virality ID:" + viralityItem.id);

        if (viralityItem.id == 1) { //If this is ask life - send give life to the friend
            // When the request limit is hit, every button tagged AcceptButtonsPR is disabled and
            // the row stays, with nothing sent or recorded.
            if (FriendsManager.CheckRequestLimitExceeded()) {
                GameObject[] buggedBtns = GameObject.FindGameObjectsWithTag("AcceptButtonsPR");
                foreach(GameObject btnObj in buggedBtns){
                    NguiHelper.setButtonEnabled(btnObj.GetComponent<UIButton>(), false);
                }
                return;
            }
            RequestVirality.GiveLife(presentController.friend_id, null);
            // Sending a life back replaces the local drop for this item.
            needDrop = false;
        }

        if (needDrop)
        {
            // Uses the last life drop; -1 when there is none.
            int lifeDropIndex = -1;
            for (int i = 0; i < viralityItem.drops.items.Count; i++)
            {
                LifeDropItem lifeItem = viralityItem.drops.items[i] as LifeDropItem;

                if (lifeItem != null)
                {
                    lifeDropIndex = i;
                }
            }

            if (presentsUI.CurrentAction == 0)
            {
                int lifeDropCount = lifeDropIndex >= 0 ? viralityItem.drops.items[lifeDropIndex].count : 0;
                if (needOnceToAll && lifeDropIndex >= 0)
                {
                    // Free life slots; e.g. maxCount 5 and count 3 give 2.
                    int maxLifeValue = UserData.instance.life.maxCount - UserData.instance.life.count;

                    // The informer's life amount is the row count of this orientation's get-all
                    // list, capped at the free slots: 4 rows with 2 free slots shows 2.
                    int currentLifeValue = isLandscape ? presentsUI.landscapeGetAllActionList.Count : presentsUI.portraitGetAllActionList.Count;

                    if (currentLifeValue - maxLifeValue > 0)
                    {
                        currentLifeValue = maxLifeValue;
                    }

                    viralityItem.drops.items[lifeDropIndex].count = currentLifeValue;
                }

                if (viralityItem.drops.items != null && viralityItem.drops.items.Count > 0)
                {
                    WindowsManager.instance.ShowRewardInformer(viralityItem.drops.items);
                }

                if (needOnceToAll && lifeDropIndex >= 0)
                {
                    // Restored after showing, because the library item is shared and ApplyDrop
                    // needs the per-row amount.
                    viralityItem.drops.items[lifeDropIndex].count = lifeDropCount;
                }
            }

            // Runs on every needDrop path, including later get-all rows that skipped the informer.
            presentsUI.ApplyDrop(viralityItem, presentController.friend_id);

            // A single accept resets the counter, while a get-all pass increments it so only its
            // first row shows the informer.
            if (!needOnceToAll)
            {
                presentsUI.CurrentAction = 0;
            }
            else
            {
                presentsUI.CurrentAction++;
            }
        }
        LogTable.AddTransactionPlatformAction(viralityItem.id, true, presentController.friend_id, UserData.instance.socialID, "referrer");

        presentsUI.acceptIds.Add(presentController.notificationID);

        DecreaseVirality();
        // The slide to x -560 and the destroy share fadeTime, so the row leaves the view as it is
        // removed.
        TweenPosition.Begin(presentController.gameObject, fadeTime, new Vector3(-560, presentController.gameObject.transform.localPosition.y, 0));
        Destroy(presentController.gameObject, fadeTime);
    }

    /// <summary>
    /// Never drops the count below zero; at zero it logs a warning and leaves the count as it is.
    /// </summary>
    public static void DecreaseVirality()
    {
        if (UserData.instance.viralityCount > 0)
        {
            UserData.instance.viralityCount--;
        }
        else
        {
            Debug.LogWarning("Virality count less 0");
        }
    }

    void Update()
    {
        // Polled every frame; an expired row slides out, the grid is resorted from the row's y
        // position, and the parent object is destroyed after fadeTime.
        if (presentController.timeExpired)
        {
            TweenPosition.Begin(presentController.gameObject, fadeTime, new Vector3(-560, presentController.gameObject.transform.localPosition.y, 0));
            presentsUI.ResortGrid(presentController.transform.localPosition.y);
            Destroy(transform.parent.gameObject, fadeTime);
        }
    }

    private void OnDestroy()
    {
        // Removes the action pair added in Start, so later get-all passes do not call into this
        // row.
        presentsUI.RemoveGetAllActionFromList(isLandscape, buttonsActions);
        presentsUI.RebuildGrid();
    }
}
