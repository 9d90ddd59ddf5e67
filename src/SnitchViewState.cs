/*
 * View state for snitch gems. Load spawns the Snitch prefab under the gem view and, when the gem
 * has a generator cell, slides it up from that cell. After 0.1 seconds the born placeholder is
 * swapped for the main body, coloured by the gem color. Jump, Fall, Click and Restore play or stop
 * wing clips, and Eat flies the snitch up before running a callback. Cleanup moves the snitch
 * under the panel, which destroys it a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnitchViewState : BaseGemViewState
{
    private SnitchView snitchView;
    private float deltaY;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);
        Create();
    }

    public override void Blow()
    {
        base.Blow();
    }

    public override void Cleanup()
    {
        snitchView.scaleAnimator.enabled = true;
        snitchView.idleAnimator.enabled = false;
        snitchView.leftWingAnimator.enabled = true;
        snitchView.rightWingAnimator.enabled = true;

        Born();

        // Reparenting to the panel takes the snitch out of the gem view's hierarchy, so it stays
        // until the delayed destroy one second later.
        snitchView.transform.parent = PlayPanel.instance.transform;
        PlayPanel.instance.Invoke(1f, () =>
        {
            GameObject.Destroy(snitchView.snitchGameObject);
        });

        base.Cleanup();
    }

    public void Jump()
    {
        // Fettered or dirty cells put the body at z 5 and other cells at z -100, which sets its
        // depth relative to those overlays.
        if (view.gem.cell.hasFetter || view.gem.cell.HasDirt)
        {
            snitchView.scaleAnimator.transform.localPosition = new Vector3(0f, 0f, 5f);
        }
        else
        {
            snitchView.scaleAnimator.transform.localPosition = new Vector3(0f, 0f, -100f);
        }

        AnimateWings("90");
    }

    public void Fall()
    {
        AnimateWings("45");
    }

    public void Click()
    {
        AnimateWings("30");
    }

    public void Restore()
    {
        StopAnimateWings();
    }

    private void AnimateWings(string clipName)
    {
        snitchView.leftWingSpriteAnimator.Play(clipName);
        snitchView.rightWingSpriteAnimator.Play(clipName);
    }

    private void StopAnimateWings()
    {
        snitchView.leftWingSpriteAnimator.Stop();
        snitchView.rightWingSpriteAnimator.Stop();
    }

    public void Eat(System.Action callback)
    {
        snitchView.moveOutAnimator.AnimateFromCurrentPosition(new Vector2(0f, 700f));
        snitchView.moveOutAnimator.duration = 1f;
        snitchView.moveOutAnimator.onFinished.Clear();
        snitchView.moveOutAnimator.onFinished.Add(new EventDelegate(delegate ()
        {

            callback();

        }));
        AnimateWings("90_loop");
    }

    private void Create()
    {
        GameObject snitchPrefab = GameObject.Instantiate(Resources.Load("Snitch")) as GameObject;
        snitchPrefab.transform.parent = view.transform;
        snitchPrefab.transform.localPosition = Vector3.zero;
        snitchPrefab.transform.localScale = Vector3.one;
        snitchPrefab.name = "Snitch";

        snitchView = view.GetComponentInChildren<SnitchView>();

        if (view.gem.cell.snitchMechanics != null)
        {
            // The offset from the generator cell to this gem sets where the snitch starts. For
            // example, a generator at y 0 and a gem at y 2 give 2, so it starts 2 units lower and
            // moves up over 0.1 seconds.
            float deltaY = view.transform.position.y - PlayPanel.instance.cellsLayer.cellViews[view.gem.cell.snitchMechanics.cell].transform.position.y;

            snitchView.moveInAnimator.AnimateToCurrentPosition(new Vector2(0f, -deltaY), 0f, 0.1f);
            snitchView.bornGameObject.transform.localPosition = new Vector2(0f, -deltaY);
        }
        Jump();

        PlayPanel.instance.StartCoroutine(BornCoroutine());
    }

    IEnumerator BornCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        // Unity reports a destroyed view as null, so a gem that was cleaned up earlier skips this
        // second Born.
        if (snitchView != null)
        {
            Born();
        }
    }

    void Born()
    {
        snitchView.bornGameObject.SetActive(false);
        snitchView.mainGameObject.SetActive(true);

        if (gem != null && gem.color != null)
        {
            // Pads the color id to two digits: id 3 selects snitch_03 and id 12 selects snitch_12.
            snitchView.ballSprite.SetSprite("snitch_" + (gem.color.id < 10 ? "0" : string.Empty) + gem.color.id.ToString());
        }
    }

}
