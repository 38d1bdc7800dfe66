/*
 * Represents one grid cell that the player drags from onto a neighbouring cell to send its flow
 * downstream. Each cell has at most one outgoing link (flowTo), and linking or unlinking pushes a
 * signed change in currentFlow through AddFlow to every cell further down the chain. OnSelect
 * starts FollowFinger, which stretches the line towards the finger and hover-highlights
 * neighbours; OnSelectUp then links to the cell under the finger or, on a quick tap, drops the
 * link. Display refreshes are delayed by flowDelay per chain step, so colours and sounds ripple
 * along the chain. The static colours, gradient, scale sizes and inPlay flag are shared by every
 * cell.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Lean.Touch;

[RequireComponent(typeof(LineRenderer))]
public class FlowLine : LeanSelectableBehaviour {

	/// <summary>
	/// x and y are reported through OnNoFlowSelect, and index through OnFlowConnect.
	/// </summary>
	public int x, y, index;
	public SpriteRenderer knob;
	/// <summary>
	/// These tiles are recoloured together with the background in UpdateCellDisplay.
	/// </summary>
	public List<SpriteRenderer> tiles = new List<SpriteRenderer>();

	/// <summary>
	/// Holds baseFlow plus all flow sent in by upstream cells.
	/// </summary>
	private int currentFlow = 1;
	/// <summary>
	/// Seconds added per chain step; for example, a cell two steps down a chain refreshes 0.2 s
	/// after the change.
	/// </summary>
	private float flowDelay = 0.1f;

	public static float maxGoalFlow;
	public static float minGoalFlow;
	/// <summary>
	/// Sampled at the position of currentFlow in uniqueValues when a cell meets its goal.
	/// </summary>
	public static Gradient gradient;
	public static Color onCoinColor;
	public static Color offCoinColor;
	public static Color onTextColor;
	public static Color offTextColor;
	public static Color lineStartColor;
	public static Color underLineColor;
	public static Color lineEndColor;
	public static Color goalColor;
	public static Color highlightedColor;
	public static List<float> uniqueValues;
	public static Vector3 selectedScaleSize = new Vector3(0.4f, 0.4f, 0.4f);
	/// <summary>
	/// Start overwrites this with the background's own scale; because the field is static, the last
	/// cell to start sets it for all cells.
	/// </summary>
	public static Vector3 unselectedScaleSize = new Vector3(1.9f, 1.9f, 1.9f);
	/// <summary>
	/// When false, pressing a cell only plays its sound and no drag starts.
	/// </summary>
	public static bool inPlay = true;
	private static float showHideTweenTime = 0.25f;

	public LineRenderer line, underline;
	/// <summary>
	/// Finger driving the current drag; OnSelectUp nulls it, which ends the FollowFinger loop on
	/// its next frame.
	/// </summary>
	private LeanFinger finger;
	private LeanSelect leanSelect;
	public List<FlowLine> neighbors = new List<FlowLine>();

	public SpriteRenderer background, highlighter;
	/// <summary>
	/// The single downstream neighbour; null means this cell ends its chain.
	/// </summary>
	private FlowLine flowTo;
	private int baseFlow;
	public TextMeshPro flow, goalFlowText;
	private float goalFlow;

	/// <summary>
	/// Once set, SetFlow and AddNeighbor refuse, UpStream returns true and the cell is drawn blank.
	/// </summary>
	private bool disabled;

	/// <summary>
	/// add is true for a new link and false for a removed one; prev is the previous target's index,
	/// or -1 if there was none.
	/// </summary>
	public delegate void FlowConnectAction(bool add, int from, int to, int prev);
	public event FlowConnectAction OnFlowConnect;
	public delegate void NoFlowSelectAction(int x, int y);
	public event NoFlowSelectAction OnNoFlowSelect;

	private void Awake()
    {
		leanSelect = FindObjectOfType<LeanSelect>();
		highlighter.color = Color.clear;
		// Remembered so the goal label can be tweened back here after it shrinks into the cell.
		startingPosition = goalFlowText.transform.localPosition;
    }

    /// <summary>
    /// Runs once per frame while the finger stays down, then redraws the settled link or clears the
    /// lines.
    /// </summary>
    IEnumerator FollowFinger()
    {
        while (finger != null && LeanTouch.Fingers.Contains(finger))
        {
			// Projects the finger to a depth equal to the camera's distance along z.
			Vector3 screenClosePoint = finger.GetWorldPosition(Mathf.Abs(Camera.main.transform.position.z));
			Vector3 offset = screenClosePoint - line.GetPosition(0);
			// Keeps the drag line at most 4 units long; a finger 6 units away puts the end 4 units
			// along the same direction.
			float screenCloseDistance = Mathf.Clamp(Vector3.Distance(line.GetPosition(0), screenClosePoint), 0f,4f);
			screenClosePoint = line.GetPosition(0) + offset.normalized * screenCloseDistance;
			line.SetPosition(1, screenClosePoint);
			// A zero direction makes the raycast test only the point under the finger.
			RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(finger.ScreenPosition), Vector2.zero);
			if (hit)
			{
				Transform t = hit.transform;
				if (t != currentHover)
				{
					if (currentHover != null) currentHover.GetComponent<FlowLine>().HoverOff();
					currentHover = t;
					FlowLine hoverFlowLine = currentHover.GetComponent<FlowLine>();
					// Only neighbours get the hover effect, previewing the sound for their total
					// if this flow joined them.
					if (neighbors.Contains(hoverFlowLine)) currentHover.GetComponent<FlowLine>().HoverOn(currentFlow);
				}
			}
			else if (currentHover != null)
			{
				currentHover.GetComponent<FlowLine>().HoverOff();
				currentHover = null;
			}
			yield return null;
		}
		finger = null;
		if (flowTo) SetupLine();
		else
		{
			line.positionCount = 0;
			underline.positionCount = 0;
		}
	}

	/// <summary>
	/// Draws the link as two stubs along the way to the target: the line from 50% to 70% and the
	/// underline from 35% to 50%; with cells 2 units apart, the line spans 1.0 to 1.4 units.
	/// </summary>
	private void SetupLine()
	{
		line.positionCount = 2;
		line.startColor = lineStartColor;
		line.endColor = lineEndColor;
		line.SetPosition(0, transform.position + (flowTo.transform.position - transform.position) * 0.5f);
		line.SetPosition(1, transform.position + (flowTo.transform.position - transform.position) * 0.7f);

		underline.startColor = underLineColor;
		underline.endColor = underLineColor;
		underline.positionCount = 2;
		underline.SetPosition(0, transform.position + (flowTo.transform.position - transform.position) * 0.35f);
		underline.SetPosition(1, transform.position + (flowTo.transform.position - transform.position) * 0.5f);
	}

	public void SelectAnimationWithSound()
	{
		// A zero duration applies the scale at once.
		background.transform.DOScale(selectedScaleSize, 0.0f);
		highlighter.transform.DOScale(selectedScaleSize, 0.0f);
		SoundEffects.INSTANCE.Play(currentFlow, -1f, false);
	}

	public void HoverOn(int incomingFlow)
	{
		background.transform.localScale = selectedScaleSize;
		highlighter.transform.localScale = selectedScaleSize;
		SoundEffects.INSTANCE.Play(currentFlow + incomingFlow, -1f, true);
	}

	public void HoverOff()
	{
		background.transform.localScale = unselectedScaleSize;
		highlighter.transform.localScale = unselectedScaleSize;
	}

	public void FlipWithSound(float strength = 1.0f)
	{
		// Finishing a running pulse first makes the new one start from the resting scale.
		if (rotatingTween != null && rotatingTween.IsPlaying()) rotatingTween.Complete();

		background.transform.localScale = unselectedScaleSize;
		highlighter.transform.localScale = unselectedScaleSize;

        // Two yoyo loops shrink to the selected size and back, 0.2 s in all.
        rotatingTween = background.transform.DOScale(selectedScaleSize, 0.1f).SetLoops(2, LoopType.Yoyo);
		highlighter.transform.DOScale(selectedScaleSize, 0.1f).SetLoops(2, LoopType.Yoyo);
		SoundEffects.INSTANCE.Play(currentFlow, strength, false);
	}

	/// <summary>
	/// Refreshes the chain with growing delays; for A→B→C, A refreshes at 0.1 s and 0.2 s, B at 0.3
	/// s and C at 0.4 s.
	/// </summary>
	public void AutoAnimateFlow()
	{
		FlowLine next = this;
		int count = 1;
		next.AnimateFlow(count * flowDelay);
		while (next.GetFlowTo())
		{
			count++;
			next.AnimateFlow(count * flowDelay);
			next = next.GetFlowTo();
		}
		count++;
		next.AnimateFlow(count * flowDelay);
	}

	private void Start()
    {
		unselectedScaleSize = background.transform.localScale;
    }

    protected override void OnSelect(LeanFinger finger)
	{

		// Multi-finger touches are ignored.
		if (LeanTouch.Fingers.Count > 1) return;
		background.transform.localScale = selectedScaleSize;
		highlighter.transform.localScale = selectedScaleSize;
		if (!inPlay)
		{
			SoundEffects.INSTANCE.Play(currentFlow, -1f, true);
			return;
		}
		// The drag starts only on an actual press, not on other selection paths.
		if (!finger.Down) return;
		knob.gameObject.SetActive(false);

		line.startColor = lineStartColor;
		line.endColor = lineEndColor;
		line.positionCount = 2;
		// The drag line starts at this cell, offset 2 units along +z.
		line.SetPosition(0, transform.position - Vector3.back * 2.0f);
		this.finger = finger;
		StartCoroutine(FollowFinger());
		// A release within 0.2 s counts as a tap in OnSelectUp.
		tapThreshold = Time.time + 0.2f;
		SoundEffects.INSTANCE.Play(currentFlow, -1f, true);
    }

    /// <summary>
    /// Snapshots which selectables are selected, selects at the finger's screen position, and
    /// returns the one that became newly selected, or null.
    /// </summary>
    LeanSelectable GetSelected(LeanFinger finger)
	{
		var oldSelected = new List<LeanSelectable>();
		foreach (LeanSelectable i in LeanSelectable.Instances)
		{
			if (i.IsSelected) oldSelected.Add(i);
		}
		leanSelect.SelectScreenPosition(finger);
		foreach (LeanSelectable i in LeanSelectable.Instances)
		{
			if (i.IsSelected && !oldSelected.Contains(i)) return i;
		}
		return null;
	}

	/// <summary>
	/// Only a neighbour that is not already the target can be linked; count is the chain step used
	/// for display delays.
	/// </summary>
	public bool SetFlow(FlowLine nextFlow, int count)
	{
		if (disabled) return false;


		if (neighbors.Contains(nextFlow) && flowTo != nextFlow)
		{
			List<FlowLine> checkIfPrecedes = new List<FlowLine>();
			checkIfPrecedes.Add(this);
			// UpStream walks down from nextFlow; true means its chain reaches this cell or a
			// disabled cell, so nextFlow's own link is cut first and its flow is taken back from
			// its old target.
			bool cycle = nextFlow.UpStream(checkIfPrecedes);
			if (cycle && nextFlow.flowTo)
			{
				nextFlow.flowTo.AddFlow(-nextFlow.currentFlow, 1);
				nextFlow.flowTo = null;
				nextFlow.line.positionCount = 0;
				nextFlow.underline.positionCount = 0;
			}
			// Moves this cell's flow: if this holds 3, old target 5 and new target 4, they end at
			// 2 and 7, and each downstream cell shifts by the same amount.
			if (flowTo != null) flowTo.AddFlow(-currentFlow, count + 1);
			nextFlow.AddFlow(currentFlow, count + 1);
			flowTo = nextFlow;
			StartCoroutine(UpdateCellDisplay(count * flowDelay));
			return true;
		}
		return false;
	}

	protected override void OnSelectUp(LeanFinger finger)
	{
		background.transform.localScale = unselectedScaleSize;
		highlighter.transform.localScale = unselectedScaleSize;
		if (!inPlay) return;
		// Only the finger that started this cell's drag can finish it.
		if (!finger.Equals(this.finger)) return;
		this.finger = null;
		LeanSelectable selected = GetSelected(finger);
		int prev = flowTo? flowTo.index : -1;
		if (selected != null)
		{
			FlowLine cell = selected.gameObject.GetComponent<FlowLine>();
			bool set = SetFlow(cell, 0);
			selected.Deselect();
			if (set && OnFlowConnect != null) OnFlowConnect(true, index, cell.index, prev);
		}
		else if (flowTo != null)
		{
			// A quick tap on a linked cell, not released on another cell, removes its link; a
			// slower release leaves the link unchanged.
			if (Time.time < tapThreshold)
			{
				if (OnFlowConnect != null) OnFlowConnect(false, index, flowTo.index, prev);
				flowTo.AddFlow(-currentFlow, 1);
				flowTo = null;
			}
		} else
        {
			// A release off any cell from an unlinked cell is reported with its coordinates.
			if (OnNoFlowSelect != null)
			{
				OnNoFlowSelect(x, y);
			}
		}
		Selectable.Deselect();
		currentHover = null;
	}

	/// <summary>
	/// Follows flowTo links, adding each visited cell to others; returns true on meeting a listed
	/// or disabled cell and false at a chain end.
	/// </summary>
	public bool UpStream(List<FlowLine> others)
	{
		if (disabled) return true;
		if (flowTo == null) return false;
		if (others.Contains(flowTo)) return true;
		others.Add(this);
		return flowTo.UpStream(others);
	}

	/// <summary>
	/// Applies a signed change here and recursively to each downstream cell, adding 1 to count at
	/// each step so refreshes ripple.
	/// </summary>
	public void AddFlow(int flow, int count)
	{
		this.flow.text = currentFlow.ToString("F0");
		currentFlow += flow;
		if (flowTo != null) flowTo.AddFlow(flow, count + 1);
		StartCoroutine(UpdateCellDisplay(count * flowDelay));
	}

	public FlowLine GetFlowTo()
	{
		return flowTo;
	}

	/// <summary>
	/// Clears only the link and its drawing; flow amounts are left for the caller to adjust.
	/// </summary>
	public void RemoveFlow()
	{
		flowTo = null;
		line.positionCount = 0;
		underline.positionCount = 0;
	}

	/// <summary>
	/// Counts the links below this cell; a cell with two cells below it returns count + 2.
	/// </summary>
	public int GetDownstreamCount(int count)
	{
		if (flowTo == null) return count;
		return flowTo.GetDownstreamCount(count + 1);
	}

	public int GetCurrentFlow()
	{
		return currentFlow;
	}

	public int GetBaseFlow()
	{
		return baseFlow;
	}

	/// <summary>
	/// Shifts currentFlow by the change so incoming flow is kept: base 2 and current 5 with new
	/// base 4 gives current 7.
	/// </summary>
	public void SetBaseFlow(int flow)
	{
		if (flow != baseFlow)
		{
			currentFlow += flow - baseFlow;
			baseFlow = flow;
		}
	}

	/// <summary>
	/// Discards any incoming flow.
	/// </summary>
	public void SetCurrentFlow(int flow)
	{
		baseFlow = flow;
		currentFlow = baseFlow;
	}

	public void AnimateFlow(float delay)
	{
		StartCoroutine(UpdateCellDisplay(delay));
	}

    protected override void OnDeselect()
    {
		background.transform.localScale = unselectedScaleSize;
		highlighter.transform.localScale = unselectedScaleSize;
		if (flowTo == null)
		{
			// The knob shows only on cells without an outgoing link.
			knob.gameObject.SetActive(true);
		} else  knob.gameObject.SetActive(false);
	}

	public bool mute = false;
	private float fadedAlpha = 0.3f;
	private Color fadeColorAlpha = new Color(Color.clear.r, Color.clear.g, Color.clear.b, 0.4f);

	/// <summary>
	/// Muted or disabled cells are blanked at once without waiting; otherwise, after the delay, it
	/// updates text, colours, sound, link stubs and the goal label.
	/// </summary>
	IEnumerator UpdateCellDisplay(float delay)
	{
		if (mute || disabled)
		{
			background.color = Color.clear;
			goalFlowText.color = Color.clear;
			knob.color = Color.clear;
			flow.color = Color.clear;
			yield break;
		}

		yield return new WaitForSeconds(delay);

		flow.text = currentFlow.ToString("F0");
		goalFlowText.color = goalColor;
		knob.color = goalColor;
		if (background != null)
		{
			Color color = offCoinColor;
			if (goalFlow == currentFlow)
			{
				// Maps the value's index in uniqueValues to 0..1; with 4 values and an index of 1,
				// this gives 0.25, and a missing value (index -1) clamps to 0.
				color = gradient.Evaluate(Mathf.InverseLerp(0, uniqueValues.Count,
					uniqueValues.IndexOf(currentFlow)));
			}
			background.DOColor(color, 1.0f);
			foreach (SpriteRenderer tile in tiles) tile.DOColor(color, 1.0f);
		}
		if (currentFlow == goalFlow)
		{
			flow.color = onTextColor;
		}
		else
        {
			flow.color = offTextColor;
		}
		// Every refresh also pulses the cell and plays its sound at half strength.
		FlipWithSound(0.5f);
		if (line != null && flowTo != null)
		{
			if (flowTo != null)
			{
				SetupLine();
			}
			else
			{
				line.positionCount = 0;
				underline.positionCount = 0;
			}
		}
		if (goalFlowText != null)
        {
			// Finishes the previous label tween so the new one starts from its end state.
			if (goalFlowTweener != null && goalFlowTweener.IsPlaying()) goalFlowTweener.Complete();
			if (goalFlow == currentFlow)
            {

				// The label is shrunk into the cell centre and cleared only while it still has
				// text, so a met goal triggers this once.
				if (!goalFlowText.text.Equals(""))
				{
					goalFlowTweener = goalFlowText.transform.DOLocalMove(Vector2.zero, goalFlowMoveTweenTime).OnComplete(() => goalFlowText.text = "");
					goalFlowText.transform.DOScale(0.0f, goalFlowMoveTweenTime);
					SoundEffects.INSTANCE.PlayTrill(currentFlow, false);
				}
            } else
            {
				string txt = goalFlow.ToString();
				// Restores the label's position, size and text only when the shown text differs
				// from the goal.
				if (!goalFlowText.text.Equals(txt))
				{
					goalFlowTweener = goalFlowText.transform.DOLocalMove(startingPosition, goalFlowMoveTweenTime);
					goalFlowText.transform.DOScale(1.0f, goalFlowMoveTweenTime);
					goalFlowText.color = goalColor;
					goalFlowText.text = goalFlow.ToString();
                }
            }
        }
		if (flowTo == null)
		{
			knob.gameObject.SetActive(true);
		}
		else knob.gameObject.SetActive(false);
	}

	/// <summary>
	/// Drops the link and incoming flow, restores the base value and refreshes with no delay.
	/// </summary>
	public void Reset()
	{
		line.positionCount = 0;
		underline.positionCount = 0;
		flowTo = null;
		currentFlow = baseFlow;
		flow.text = currentFlow.ToString("F0");
		goalFlowText.text = goalFlow.ToString("F0");
		UpdateCellDisplay();
	}

	public void UpdateCellDisplay()
	{
		StartCoroutine(UpdateCellDisplay(0.0f));
	}

	public bool AddNeighbor(FlowLine line)
	{
		// Rejects duplicates, the cell itself, and any neighbour added to a disabled cell.
		if (neighbors.Contains(line) || line == this || disabled) return false;
		neighbors.Add(line);
		return true;
	}

	public void SetBaseFlow(float flow)
	{
		baseFlow = 1;
		currentFlow = 1;
	}

	public void SetGoalFlow(float flow)
	{
		goalFlow = flow;
		goalFlowText.text = flow.ToString();
	}

	public bool Matches()
	{
		return goalFlow == currentFlow;
	}

	public float GetGoalFlow()
	{
		return goalFlow;
	}

	public void HighLight()
	{
		// Kills a running highlight tween where it stands before starting the next fade.
		if (highlightTween != null && highlightTween.IsPlaying()) highlightTween.Kill(false);
		highlightTween = highlighter.DOColor(highlightedColor, 0.1f);
	}

	public void DeHighLight()
	{
		if (highlightTween != null && highlightTween.IsPlaying()) highlightTween.Kill(false);
		highlightTween = highlighter.DOColor(Color.clear, 1.0f);
	}

	public bool NeedsFlow()
	{
		// True when the cell's own base value alone does not meet its goal.
		return !(baseFlow == goalFlow);
	}

	public void ClearText()
	{
		flow.DOFade(0.0f, 1.0f);
	}

	public void SetDisabled()
	{
		disabled = true;
		// With its collider off, raycasts and selection no longer hit the cell.
		GetComponent<PolygonCollider2D>().enabled = false;
	}

	public bool IsDisabled()
	{
		return disabled;
	}

	/// <summary>
	/// Duration of the goal label's move and scale tweens.
	/// </summary>
	public float goalFlowMoveTweenTime = 0.4f;

	Tween flowTween, goalTween, spriteTween, lineStartTween, lineEndTween, rotatingTween;

	Vector3 startingPosition;

	/// <summary>
	/// Cell under the finger during a drag, so the previous one can be un-hovered.
	/// </summary>
	Transform currentHover;

	float tapThreshold;

	private Tweener goalFlowTweener;

	Tween highlightTween;

}
