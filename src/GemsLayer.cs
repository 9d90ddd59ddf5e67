using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The view layer of the gems: one GemView per gem on the board, the falls, swaps and shuffles
/// that move them, and the blasts of the special gems. Every callback fires when its animation
/// ends, over game time; that is where the board logic in PlayPanel goes on.
/// </summary>
public class GemsLayer : MonoBehaviour
{
	private const float SWAP_TIME = 0.2f;
	private const float PAW_SWAP_TIME_ADJUSTMENT = 0.2f;
	private const float EFFECT_TIME = 0.4f;
	private const float WHIP_HIT_TIME = 0.4f;
	private const float FLY_OUT_TIME = 0.3f;
	private const float TIMER_BOMB_BLOW_TIME = 1f;
	private const float GEM_Z = -2f;
	private const float SPIRAL_STEP = 16f * Mathf.PI / 180f;

	/// <summary>
	/// The view of each gem on the board, keyed by the gem itself.
	/// </summary>
	public static Dictionary<GemData, GemView> gemViews;

	private LevelData level;
	private LevelScene scene;
	private Transform[] layers;
	private Transform effectLayer;
	private readonly Stack<GemView> freeViews = new Stack<GemView>();

	public void Create(LevelData level, LevelScene scene)
	{
		this.level = level;
		this.scene = scene;
		gemViews = new Dictionary<GemData, GemView>();

		if (layers == null)
		{
			// Layer 1 lies in front of layer 0; gems are lifted there while they whirl or spin.
			layers = new Transform[] { CreateChild("GemLayer", 0f), CreateChild("TopGemLayer", -50f) };
			effectLayer = CreateChild("EffectLayer", -60f);
		}

		LoadFromSave(level);
	}

	private Transform CreateChild(string childName, float z)
	{
		GameObject child = new GameObject(childName);
		child.transform.parent = transform;
		child.transform.localPosition = new Vector3(0f, 0f, z);
		child.transform.localScale = Vector3.one;
		return child.transform;
	}

	/// <summary>
	/// Builds a view for every gem that sits on a cell, as after the start fill or a rewind.
	/// </summary>
	public void LoadFromSave(LevelData level)
	{
		this.level = level;
		foreach (GemData gem in level.gems.list)
		{
			if (gem.cell != null)
			{
				AddGem(gem, gem.cell.row, gem.cell.col);
			}
		}
	}

	public void Clear()
	{
		if (gemViews == null)
			return;

		foreach (GemView view in gemViews.Values)
		{
			view.Cleanup();
			freeViews.Push(view);
		}
		gemViews.Clear();
	}

	private Vector3 GetCellPosition(int row, int col)
	{
		return new Vector3(col * PlayPanel.CELL_WIDTH, -row * PlayPanel.CELL_HEIGHT, GEM_Z);
	}

	private GemView GetView(GemData gem)
	{
		GemView view;
		if (gem != null && gemViews != null && gemViews.TryGetValue(gem, out view))
			return view;
		return null;
	}

	private GemView PopView()
	{
		if (freeViews.Count > 0)
			return freeViews.Pop();

		// A view moves by its TweenPosition and shows its selection on the "Selection" child,
		// which must exist before GemView wakes.
		GameObject go = new GameObject("Gem");
		go.transform.parent = layers[0];
		go.AddComponent<TweenPosition>().enabled = false;
		GameObject selection = new GameObject("Selection");
		selection.transform.parent = go.transform;
		selection.transform.localPosition = Vector3.zero;
		return go.AddComponent<GemView>();
	}

	/// <summary>
	/// Shows a gem at a cell position; a generator passes the row above the board.
	/// </summary>
	public void AddGem(GemData gem, int row, int col)
	{
		// The mouse has no gem look; MouseMechanics shows it.
		if (GemLibrary.instance.IsMouseItem(gem.libItem))
			return;

		GemView view = PopView();
		view.transform.parent = layers[0];
		view.transform.localPosition = GetCellPosition(row, col);
		view.transform.localScale = Vector3.one * PlayPanel.PlayPanelScale;
		view.Load(gem);
		gemViews[gem] = view;
	}

	private void ReleaseView(GemData gem, GemView view)
	{
		gemViews.Remove(gem);
		freeViews.Push(view);
	}

	public void SilentRemoveGem(GemData gem)
	{
		GemView view = GetView(gem);
		if (view == null)
			return;
		view.Cleanup();
		ReleaseView(gem, view);
	}

	public void BlowGem(GemData gem)
	{
		GemView view = GetView(gem);
		if (view == null)
			return;
		view.BlowAndSelfRemove(PlayPanel.instance.ShowParts);
		ReleaseView(gem, view);
	}

	/// <summary>
	/// The bird look flies off the board by itself when it blows.
	/// </summary>
	public void BirdFly(GemData gem)
	{
		BlowGem(gem);
	}

	/// <summary>
	/// A rune leaves through the receiver under it.
	/// </summary>
	public void CarryOutRune(GemData gem)
	{
		GemView view = GetView(gem);
		if (view == null)
			return;
		Vector3 from = view.transform.localPosition;
		FlyOut(gem, view, from, from + new Vector3(0f, -PlayPanel.CELL_HEIGHT), false);
	}

	/// <summary>
	/// The fish flies to the cat that eats it.
	/// </summary>
	public void FeedCatByFish(GemData gem, HungryCatData catData)
	{
		GemView view = GetView(gem);
		if (view == null)
			return;
		Vector3 from = view.transform.position;
		Vector3 to = (catData != null && catData.CatView != null) ? catData.CatView.transform.position : from + new Vector3(0f, PlayPanel.CELL_HEIGHT);
		FlyOut(gem, view, from, to, true);
	}

	private void FlyOut(GemData gem, GemView view, Vector3 from, Vector3 to, bool world)
	{
		gemViews.Remove(gem);
		StartCoroutine(Move(view.transform, from, to, FLY_OUT_TIME, world, () =>
		{
			view.Cleanup();
			freeViews.Push(view);
		}));
	}

	#region moves

	/// <summary>
	/// Each gem moves to the other gem's cell. The data is swapped in the callback (or swapped back
	/// after a failed swap, with back set), so the views end where the data will be.
	/// </summary>
	public void AnimateSwap(GemData gem1, GemData gem2, Action callback, bool back = false, float timeAdjustment = 0f)
	{
		GemView view1 = GetView(gem1);
		GemView view2 = GetView(gem2);
		int left = 2;
		Action onMoveDone = () =>
		{
			left--;
			if (left == 0 && callback != null)
			{
				callback();
			}
		};

		MoveView(view1, gem2.cell, timeAdjustment, back, onMoveDone);
		MoveView(view2, gem1.cell, timeAdjustment, back, onMoveDone);
	}

	private void MoveView(GemView view, CellData target, float timeAdjustment, bool back, Action callback)
	{
		if (view == null)
		{
			callback();
			return;
		}
		Vector3 to = GetCellPosition(target.row, target.col);
		Vector3 from = view.transform.localPosition;
		view.AnimatePosition(Mathf.RoundToInt(to.x - from.x), Mathf.RoundToInt(from.y - to.y), back, timeAdjustment, callback);
	}

	public void AnimatePawSwap(GemData catchedGem, GemData targetGem, Action callback)
	{
		AnimateSwap(catchedGem, targetGem, callback, false, PAW_SWAP_TIME_ADJUSTMENT);
	}

	/// <summary>
	/// The gem already belongs to the cell; it falls there from where its view is now.
	/// </summary>
	public void DropDownGem(CellData cell, Action<CellData> callback, CellData callbackCell)
	{
		GemView view = GetView(cell.gem);
		if (view == null)
		{
			this.Invoke(SWAP_TIME, () => callback(callbackCell));
			return;
		}
		new GemFallProcessor(cell.gem, view, cell.col * PlayPanel.CELL_WIDTH, cell.row * PlayPanel.CELL_HEIGHT, 0f, () => callback(callbackCell), scene).Start();
	}

	/// <summary>
	/// The gem falls out through the input portal and in at the output portal (targetCell).
	/// </summary>
	public void DropPortalGem(CellData sourceCell, CellData targetCell, Action<CellData> colorTransformFunc, Action<CellData> callback, CellData callbackCell)
	{
		GemView view = GetView(targetCell.gem);
		if (view == null)
		{
			this.Invoke(SWAP_TIME, () => callback(callbackCell));
			return;
		}
		new GemPortalFallProcessor(sourceCell, targetCell, view, colorTransformFunc, () => callback(callbackCell), scene).Start();
	}

	/// <summary>
	/// A portal cell works only when its pair exists on the board.
	/// </summary>
	public bool IsEnablePortal(CellData cell)
	{
		if (cell == null || !cell.hasPortal)
			return false;
		return cell.hasPortalInput ? cell.bottomPortalCell != null : cell.topPortalCell != null;
	}

	public void LandGem(GemData gem)
	{
		GemView view = GetView(gem);
		if (view == null || gem.cell == null)
			return;
		view.transform.localPosition = GetCellPosition(gem.cell.row, gem.cell.col);
		view.SetBombTimerVisibility();
	}

	public void BounceGem(GemData gem, float speed)
	{
		GemView view = GetView(gem);
		if (view != null)
		{
			view.AnimateBounce(new GemBounceProcessor(view, speed));
		}
	}

	public void TransferGemsToLayer(int layer)
	{
		TransferGemsToLayer(new List<GemData>(gemViews.Keys), layer);
	}

	public void TransferGemsToLayer(List<GemData> gems, int layer)
	{
		foreach (GemData gem in gems)
		{
			GemView view = GetView(gem);
			if (view != null)
			{
				Vector3 position = view.transform.localPosition;
				view.transform.parent = layers[layer];
				view.transform.localPosition = position;
			}
		}
	}

	/// <summary>
	/// The shuffled gems spiral in to the board centre.
	/// </summary>
	public void WhirlInShuffleGems(int centerX, int centerY, Action callback)
	{
		GemView.stepFor = SPIRAL_STEP;
		Spiral(centerX, centerY, true, callback);
	}

	/// <summary>
	/// The gems spiral out from the centre to their new cells.
	/// </summary>
	public void WhirlOutShuffleGems(int centerX, int centerY, Action callback)
	{
		GemView.stepFor = -SPIRAL_STEP;
		Spiral(centerX, centerY, false, callback);
	}

	/// <summary>
	/// A spiral of two turns; its radius at the outer end equals the distance between the centre
	/// and the gem's cell, and the angle is chosen so the outer end lies on that cell.
	/// </summary>
	private void Spiral(int centerX, int centerY, bool inward, Action callback)
	{
		Vector2 center = new Vector2(centerX, -centerY);
		List<GemView> views = new List<GemView>();
		foreach (GemView view in gemViews.Values)
		{
			CellData cell = view.gem != null ? view.gem.cell : null;
			if (cell != null && !cell.isUntouchable && cell.TestAllowsSwapOutGem())
				views.Add(view);
		}

		int left = views.Count;
		Action onViewDone = () =>
		{
			left--;
			if (left == 0 && callback != null)
				callback();
		};
		if (left == 0)
		{
			if (callback != null)
				callback();
			return;
		}

		foreach (GemView view in views)
		{
			Vector3 outer = inward ? view.transform.localPosition : GetCellPosition(view.gem.cell.row, view.gem.cell.col);
			float dx = outer.x - center.x;
			float dy = outer.y - center.y;
			view.centr = center;
			view.Step = Mathf.Sqrt(dx * dx + dy * dy) * 0.5f;
			view.angle = Mathf.Atan2(-dy, dx);
			view.time = inward ? Math.PI * 4 : 0;
			view.AnimateSpiral(onViewDone);
			view.spiralPlay = true;
		}
	}

	#endregion

	#region looks

	public void ShowTransformation(GemData gem)
	{
		GemView view = GetView(gem);
		if (view != null)
			view.ShowTransformation();
	}

	/// <summary>
	/// The gem changed colour (chameleon, portal converter): its look is loaded again, keeping its
	/// bubble.
	/// </summary>
	public void TransformColor(GemData gem, GemData newGem, BubbleController bubbleController)
	{
		GemView view = GetView(gem);
		if (view == null || newGem == null)
			return;
		view.Reload(newGem);
		if (bubbleController != null)
			newGem.bubbleController = bubbleController;
		if (newGem != gem)
		{
			gemViews.Remove(gem);
			gemViews[newGem] = view;
		}
	}

	public void VisibleSelection(GemData gem, bool visible)
	{
		GemView view = GetView(gem);
		if (view != null)
			view.ShowSelection(visible);
	}

	public void ShowHint(GemData gem)
	{
		GemView view = GetView(gem);
		if (view != null)
			view.ShowHint();
	}

	#endregion

	#region blasts

	private Vector3 GetCellPosition(CellData cell)
	{
		return GetCellPosition(cell.row, cell.col);
	}

	/// <summary>
	/// Shows a blast object over the board for a while; the board logic keeps its own timing.
	/// </summary>
	private GameObject ShowEffect(string effectName, Vector3 position, float time)
	{
		GameObject effect = new GameObject(effectName);
		effect.transform.parent = effectLayer;
		effect.transform.localPosition = position;
		effect.transform.localScale = Vector3.one * PlayPanel.PlayPanelScale;
		this.Invoke(time, () => Destroy(effect));
		return effect;
	}

	public void BlowLine(CellData mainCell, bool vertical)
	{
		ShowEffect(vertical ? "LineBlastVertical" : "LineBlastHorizontal", GetCellPosition(mainCell), EFFECT_TIME);
	}

	public void BlowBomb(CellData mainCell)
	{
		ShowEffect("BombBlast", GetCellPosition(mainCell), EFFECT_TIME);
	}

	public void BlowBigBomb(CellData mainCell)
	{
		ShowEffect("BigBombBlast", GetCellPosition(mainCell), EFFECT_TIME);
	}

	public void BlowCross(CellData mainCell)
	{
		ShowEffect("CrossBlast", GetCellPosition(mainCell), EFFECT_TIME);
	}

	public void BlowTripleCross(CellData mainCell)
	{
		ShowEffect("TripleCrossBlast", GetCellPosition(mainCell), EFFECT_TIME);
	}

	/// <summary>
	/// The coin's wave runs from its cell to the board edge at (blowRow, blowCol), at the speed of
	/// the hits it makes.
	/// </summary>
	public void BlowCoin(CellData coinCell, int rowDelta, int colDelta, int blowRow, int blowCol)
	{
		int distance = Mathf.Abs(blowRow - coinCell.row) + Mathf.Abs(blowCol - coinCell.col);
		float time = PlayPanel.COIN_HIT_WAVE_SPEED * distance;
		GameObject wave = ShowEffect("CoinBlast", GetCellPosition(coinCell), time);
		StartCoroutine(Move(wave.transform, GetCellPosition(coinCell), GetCellPosition(blowRow, blowCol), time, false, null));
	}

	/// <summary>
	/// A fireball flies from the colour bomb to the cell; the callback hits the cell when it lands.
	/// speed above 1 makes it fly faster.
	/// </summary>
	public void ShowColorBombBlast(CellData mainCell, CellData cell, Action<CellData> callback, int speed = 1)
	{
		float time = CellData.GetNormalDistance(mainCell, cell) * PlayPanel.COLOR_BLAST_TIME_PER_CELL / Mathf.Max(1, speed);
		ShowBlast("ColorBombBlast", mainCell, cell, time, callback);
	}

	public void ShowClewBlast(CellData mainCell, ColorLibItem blowColor, CellData cell, Action<CellData> callback)
	{
		float time = CellData.GetNormalDistance(mainCell, cell) * PlayPanel.CLEW_BLAST_TIME_PER_CELL;
		ShowBlast("ClewBlast", mainCell, cell, time, callback);
	}

	private void ShowBlast(string effectName, CellData mainCell, CellData cell, float time, Action<CellData> callback)
	{
		GameObject blast = new GameObject(effectName);
		blast.transform.parent = effectLayer;
		StartCoroutine(Move(blast.transform, GetCellPosition(mainCell), GetCellPosition(cell), time, false, () =>
		{
			Destroy(blast);
			if (callback != null)
				callback(cell);
		}));
	}

	public void AnimateWhipHit(CellData targetCell, Action callback)
	{
		ShowEffect("WhipHit", GetCellPosition(targetCell), WHIP_HIT_TIME);
		this.Invoke(WHIP_HIT_TIME, callback);
	}

	/// <summary>
	/// The expired timer bomb explodes over the board; the callback goes on once the explosion is
	/// over.
	/// </summary>
	public void BlowTimerBomb(Action callback)
	{
		GemData timerBomb = level.getAnyExpiredTimerBomb();
		if (timerBomb != null && GetView(timerBomb) != null)
		{
			timerBomb.isExploaded = true;
			PlayPanel.instance.animateTimerBombExplosion(timerBomb, gameObject, callback);
		}
		this.Invoke(TIMER_BOMB_BLOW_TIME, callback);
	}

	#endregion

	#region snitch

	private SnitchViewState GetSnitchState(GemData gem)
	{
		GemView view = GetView(gem);
		return view != null ? view.State as SnitchViewState : null;
	}

	public void AnimateSnitchClick(GemData gem)
	{
		SnitchViewState state = GetSnitchState(gem);
		if (state != null)
			state.Click();
	}

	public void AnimateSnitchSwap(GemData gem)
	{
		SnitchViewState state = GetSnitchState(gem);
		if (state != null)
			state.Jump();
	}

	public void AnimateSnitchRestore(GemData gem)
	{
		SnitchViewState state = GetSnitchState(gem);
		if (state != null)
			state.Restore();
	}

	/// <summary>
	/// The eating snitch flies off the top of the board.
	/// </summary>
	public void AnimateSnitchEat(GemData gem, Action callback)
	{
		SnitchViewState state = GetSnitchState(gem);
		if (state != null)
			state.Eat(callback);
		else
			this.Invoke(FLY_OUT_TIME, callback);
	}

	#endregion

	private IEnumerator Move(Transform target, Vector3 from, Vector3 to, float time, bool world, Action done)
	{
		float passed = 0f;
		while (passed < time && target != null)
		{
			Vector3 position = Vector3.Lerp(from, to, passed / time);
			if (world)
				target.position = position;
			else
				target.localPosition = position;
			yield return null;
			passed += Time.deltaTime;
		}
		if (target != null)
		{
			if (world)
				target.position = to;
			else
				target.localPosition = to;
		}
		if (done != null)
			done();
	}
}
