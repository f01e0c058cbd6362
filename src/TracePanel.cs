/*
 * Unity UI panel where one side picks how many credits to add as boost in a trace. ShowCorp or
 * ShowRunner resets the boost to zero and records the base value, the boost cap and an auto value,
 * then stores a submit callback. The plus and minus buttons move the boost between zero and the
 * cap, and UpdateUI refreshes the buttons and labels after each change. The trace button submits
 * the chosen boost, and the auto button submits the precomputed auto value. Submitting does not
 * hide the panel; Hide does that.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TracePanel : MonoBehaviour
{
	public void Start()
	{
		// Listeners are wired once in Start, so showing the panel again reuses them.
		mIncrementBoost.onClick.AddListener(OnIncrement);
		mDecrementBoost.onClick.AddListener(OnDecrement);
		mTraceButton.onClick.AddListener(OnTrace);
		mAutoButton.onClick.AddListener(OnAutoTrace);
	}

	// Starting trace strength, current max boost, maximum runner link that could be reached
	public void ShowCorp(int baseStrength, int maxCorpBoost, int maxPossibleRunnerLink, System.Action<int> onSubmitFunc)
	{
		mSide = PlayerSide.Corporation;

		gameObject.SetActive(true);

		mBoostAmount = 0;
		mBaseStrength = baseStrength;
		mMaxBoost = maxCorpBoost;
		mBaseText.text = baseStrength.ToString();

		// Figure out the cost the corp would need to exceed the max link value
		int maxRunnerAutoBoost = maxPossibleRunnerLink - baseStrength + 1;
		// If zero or less, the runner can't ever get enough link for success
		maxRunnerAutoBoost = System.Math.Max(maxRunnerAutoBoost, 0);
		// For example, base strength 3 and max link 5 give 5 - 3 + 1 = 3 credits, which makes
		// strength 6, one above the link.
		mAutoTraceValue = maxRunnerAutoBoost;
		mAutoText.text = "Runner Max Link: " + maxPossibleRunnerLink;
		mAutoButtonText.text = $@"Guarantee Success ({maxRunnerAutoBoost}<sprite name=""credit"">)";
		// The guarantee button is disabled when the corp's boost cap cannot cover its cost.
		mAutoButton.interactable = maxCorpBoost >= maxRunnerAutoBoost;

		mHeaderFrame.SetActive(false);

		mOnSubmitFunc = onSubmitFunc;

		UpdateUI();
	}

	// Starting link, current max boost, final corp strength
	public void ShowRunner(int baseLink, int maxRunnerBoost, int corpStrength, System.Action<int> onSubmitFunc)
	{
		mSide = PlayerSide.Runner;

		gameObject.SetActive(true);

		mHeaderFrame.SetActive(transform);
		mHeaderText.text = $"Trace Strength: {corpStrength}";

		mBoostAmount = 0;
		mBaseStrength = baseLink;
		mMaxBoost = maxRunnerBoost;
		mBaseText.text = baseLink.ToString();

		// Figure out the value needed to match the corp trace
		int autoCost = corpStrength - baseLink;
		// For example, trace 5 and link 2 give a cost of 3, while link 6 gives -1, which is
		// clamped to 0.
		autoCost = System.Math.Max(autoCost, 0);
		mAutoTraceValue = autoCost;
		mAutoText.text = "";

		mAutoButtonText.text = $@"Match ({autoCost}<sprite name=""credit"">)";
		// The match button is disabled when the runner's boost cap cannot reach the corp strength.
		mAutoButton.interactable = maxRunnerBoost >= autoCost;

		mOnSubmitFunc = onSubmitFunc;

		UpdateUI();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	private void UpdateUI()
	{
		// Because these bounds disable the buttons, normal clicks keep OnIncrement and OnDecrement
		// within their asserts.
		mIncrementBoost.interactable = mBoostAmount < mMaxBoost;
		mDecrementBoost.interactable = mBoostAmount > 0;

		mBoostAmountText.text = "+" + mBoostAmount + @"<sprite name=""credit"">";

		if (mSide == PlayerSide.Corporation) {
			mTraceButtonText.text = $"Trace\n{mBaseStrength + mBoostAmount}";
			mTraceButtonText.color = Color.black;
		}
		else {
			mTraceButtonText.text = $"Set Link\n{mBaseStrength + mBoostAmount}";
			// The label turns green once the boost reaches the match cost from ShowRunner and
			// stays red below it.
			mTraceButtonText.color = mBoostAmount >= mAutoTraceValue ? Color.green : Color.red;
		}
	}

	private void OnTrace()
	{
		// The callback receives only the extra credits, not base plus boost.
		mOnSubmitFunc?.Invoke(mBoostAmount);
	}

	private void OnDecrement()
	{
		mBoostAmount--;
		Asserts.True(mBoostAmount >= 0);
		UpdateUI();
	}

	private void OnIncrement()
	{
		mBoostAmount++;
		Asserts.True(mBoostAmount <= mMaxBoost);
		UpdateUI();
	}

	private void OnAutoTrace()
	{
		// This submits the auto value whatever the boost counter currently shows.
		mOnSubmitFunc?.Invoke(mAutoTraceValue);
	}

	[SerializeField]
	private Button mIncrementBoost;

	[SerializeField]
	private Button mDecrementBoost;

	[SerializeField]
	private Button mTraceButton;

	[SerializeField]
	private TextMeshProUGUI mTraceButtonText;

	[SerializeField]
	private TextMeshProUGUI mBaseText;

	[SerializeField]
	private TextMeshProUGUI mBoostAmountText;

	[SerializeField]
	private TextMeshProUGUI mAutoText;

	[SerializeField]
	private Button mAutoButton;

	[SerializeField]
	private TextMeshProUGUI mAutoButtonText;

	[SerializeField]
	private GameObject mHeaderFrame;

	[SerializeField]
	private TextMeshProUGUI mHeaderText;

	/// <summary>
	/// Holds the corp's trace strength or the runner's link, depending on mSide.
	/// </summary>
	private int mBaseStrength;
	private int mBoostAmount;
	private int mMaxBoost;
	/// <summary>
	/// The credits the auto button submits: the guarantee cost for the corp, or the match cost for
	/// the runner.
	/// </summary>
	private int mAutoTraceValue;

	private PlayerSide mSide;
	private System.Action<int> mOnSubmitFunc;
}
