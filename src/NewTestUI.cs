/*
 * Draws an immediate-mode Unity GUI panel that lets the player answer the current DecisionRequest
 * and raises ResponseSelected with a matching DecisionResponse. SetCurrentRequest stores the
 * request and a game-state snapshot, which is used to turn card and server ids into labels. OnGUI
 * runs on every GUI event and hands off to DrawActionButtons, which picks a layout by the
 * request's runtime type. Multi-step answers such as toggles, credit splits, orderings and
 * groupings keep their in-progress state in fields between OnGUI calls. Many layouts appear only
 * while the "Show all options" toggle is on, and Init must supply the card database before a
 * card-name request is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Netrunner.Client;
using Netrunner.Protocol;
using UnityEngine;
using UnityEngine.UI;

public class NewTestUI : MonoBehaviour
{
    /// <summary>
    /// While this is null, OnGUI draws only its top spacing and no controls.
    /// </summary>
    private DecisionRequest mCurrentRequest;
    private ClientGameState mLastGameState;
    /// <summary>
    /// Backs the "Show all options" toggle. When it is off, most request types draw nothing, and
    /// the action list hides its common action types.
    /// </summary>
    private bool mShowAll = false;
    
    private bool mShowAutoPassSettings = false;

    /// <summary>
    /// Raised with the player's answer. It is invoked with ?., so with no subscribers a click has
    /// no effect.
    /// </summary>
    public event Action<DecisionResponse> ResponseSelected;
    /// <summary>
    /// Toggle state indexed by option or card position, shared by the multi-select option,
    /// constraint and multi-card layouts. It is replaced by 1000 false entries on each
    /// SetCurrentRequest, so indices must stay below 1000.
    /// </summary>
    private bool[] mSelected;

    /// <summary>
    /// Set for card-name requests so the search field gets keyboard focus once, on the first pass
    /// after it has been drawn.
    /// </summary>
    private bool mSetFocusNextFrame = false;

    /// <summary>
    /// Kept between passes so the action list stays scrolled where the player left it.
    /// </summary>
    private Vector2 mActionScroll;
    private Vector2 mEncounterScroll;
    
    /// <summary>
    /// Mutable pair of a legal credit source and the amount taken from it. The +/- buttons keep
    /// Amount between 0 and Source.Amount.
    /// </summary>
    public class CreditAllocationEntry
    {
        public CreditSource Source;
        public int Amount;
    }

    /// <summary>
    /// Null until a credit request is first drawn. It is set back to null only by Submit, not by
    /// SetCurrentRequest, so an unsubmitted allocation carries over.
    /// </summary>
    private List<CreditAllocationEntry> mCreditAllocations = null;

    /// <summary>
    /// Working order for an OrderCardsRequest. It is copied from the request on first draw and
    /// cleared on Submit.
    /// </summary>
    private List<int> mOrderedIds = null;
    /// <summary>
    /// One list of card ids per group for a GroupCardsRequest. It is built on first draw and
    /// cleared on Submit.
    /// </summary>
    private List<List<int>> mGroupedIds = null;

    /// <summary>
    /// Card-name search text. It is kept across passes and is not cleared when a new request
    /// arrives.
    /// </summary>
    private string mText = "";

    private CardDatabase mCardDatabase;

    public void Init(CardDatabase db)
    {
        mCardDatabase = db;
    }

    /// <summary>
    /// Must be called before OnGUI can show anything. It also discards any toggle state left from
    /// the previous request.
    /// </summary>
    public void SetCurrentRequest(DecisionRequest req, ClientGameState gameState)
    {
        mSelected = new bool[1000];
        mCurrentRequest = req;
        mLastGameState = gameState;
        // The search field only exists for card-name requests, so focus is requested only for
        // them. The focus is applied after the field is drawn.
        if (mCurrentRequest is SelectCardNameRequest)
        {
            mSetFocusNextFrame = true;
        }
    }
    
    /// <summary>
    /// Maps a StopType to a four-way selection grid by casting it to int. Index i of the labels is
    /// taken as (StopType)i, so 0 is Pass, 1 Stop, 2 Bluff and 3 Smart.
    /// </summary>
    StopType AutoPassRow(StopType current)
    {
        var used = (int)current;
        var texts = new string[] { "Pass", "Stop", "Bluff", "Smart" };
        used = GUILayout.SelectionGrid ( used, texts, 4);
        return (StopType)used;
    }

    private const int ActionAreaWidth = 250;
    private const int ActionAreaHeight = 150;

    private void OnGUI()
    {
        // Scale factor against a 1920-pixel-wide layout. For example, a 1280-wide screen gives
        // about 0.667.
        float scaleX = Screen.width / 1920f;

        // Pushes the layout down 14% of the screen height. This runs even when there is no
        // request.
        GUILayout.Space(Screen.height * 0.14f);
        if (mCurrentRequest == null)
            return;

        mShowAll = GUILayout.Toggle(mShowAll, "Show all options");

        // With a 1920x1080 screen, h is 250 and w is 150, so y is 1080 - 150 - 250 = 680. The area
        // then spans 680 to 930, leaving w pixels free below it.
        var h = ActionAreaWidth * scaleX;
        var w = ActionAreaHeight * scaleX;
        var y = Screen.height - w - h;

        // A width of 0.10417 of the screen is about 200 pixels at 1920 wide.
        GUILayout.BeginArea(new Rect(0, y, (float)Screen.width * 0.10417f, h));
        mActionScroll = GUILayout.BeginScrollView(mActionScroll);
        // When the buttons do not fill the scroll view, the flexible space pushes them to its
        // bottom.
        GUILayout.FlexibleSpace();
        DrawActionButtons();
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    /// <summary>
    /// Chooses widgets by the runtime type of mCurrentRequest and raises ResponseSelected when the
    /// player commits. GUILayout.Button returns true only on the event of the click, so each answer
    /// is sent once per click.
    /// </summary>
    private void DrawActionButtons()
    {
        // Word-wrapping copies of the built-in skin styles, so long card or action text wraps
        // inside the narrow area.
        var buttonStyle = new GUIStyle((GUIStyle)"button") { wordWrap = true };
        var toggleStyle = new GUIStyle((GUIStyle)"toggle") { wordWrap = true };
        if (mCurrentRequest is SelectSimpleOptionRequest option)
        {
            // An exactly-one choice gets one button per option, and only when show-all is on. A
            // click answers at once.
            if (option.Maximum == 1 && option.Minimum == 1)
            {
                if (mShowAll)
                {
                    for (int i = 0; i < option.Options.Count; i++)
                    {
                        // Disabled options are drawn greyed and cannot be clicked. GUI.enabled is
                        // restored after the loop so later controls are not affected.
                        GUI.enabled = option.EnabledOptions[i];
                        if (GUILayout.Button(option.Options[i], buttonStyle))
                        {
                            ResponseSelected?.Invoke(new SelectSimpleOptionResponse
                            {
                                ChosenIndices = new List<int> { i }
                            });
                        }
                    }
                    GUI.enabled = true;
                }
            }
            else if (option.Maximum != 1)
            {
                // Multi-select path, where a Maximum of 0 means no upper limit. A Maximum of 1
                // with a Minimum other than 1 matches neither branch and draws nothing.
                var used = 0;
                for (int i = 0; i < option.Options.Count; i++)
                {
                    GUI.enabled = option.EnabledOptions[i];
                    var optionText = option.Options[i];
                    mSelected[i] = GUILayout.Toggle(mSelected[i], optionText);
                    if (mSelected[i])
                        ++used;
                }
                // Done is enabled only when the checked count is within bounds. For example, with
                // Minimum 1 and Maximum 2, three checked options disable it.
                GUI.enabled = used >= option.Minimum && (used <= option.Maximum || option.Maximum == 0);
                // The response lists the checked indices in ascending order.
                if (GUILayout.Button("Done"))
                {
                    var response = new SelectSimpleOptionResponse { ChosenIndices = new List<int>() };
                    for (int i = 0; i < option.Options.Count; i++)
                    {
                        if (mSelected[i])
                            response.ChosenIndices.Add(i);
                    }
                    ResponseSelected?.Invoke(response);
                }
                GUI.enabled = true;
            }
        }
        // Single() requires OptionsPerCard to hold exactly one list and throws otherwise. Each
        // button is labelled with the option number itself and sends just that number.
        if (mCurrentRequest is SelectSubroutinesRequest subs)
        {
            if (mShowAll && subs.Maximum == 1 && subs.Minimum == 1)
            {
                for (int i = 0; i < subs.OptionsPerCard.Single().Count; i++)
                {
                    var optionNum = subs.OptionsPerCard.Single()[i];
                    if (GUILayout.Button(optionNum.ToString(), buttonStyle))
                    {
                        ResponseSelected?.Invoke(SelectSubroutinesResponse.FromRequestAndSubList(mCurrentRequest,
                            new List<int> { subs.OptionsPerCard.Single()[i]  }));
                    }
                }

                return;
            }
        }
        else if (mCurrentRequest is AvailableActionsRequest actions)
        {
            // Works on a copy so moving Purge does not reorder the request's own list.
            var actionsList = new List<AvailableActionModel>(actions.Actions);
            var purge = actionsList.FirstOrDefault(a => a.Type == PlayerActionType.Purge);
            // Purge is moved to the front only when there are other actions to put it ahead of.
            if (purge != null && actionsList.Count > 1)
            {
                actionsList.Remove(purge);
                actionsList.Insert(0, purge);
            }

            foreach (var action in actionsList)
            {
                // Unless show-all is on, the listed routine action types are hidden, while
                // unlisted types such as Wish are always shown. A SelectTrigger is hidden only
                // when it is the sole trigger for its Card1Id; a card with two or more triggers
                // keeps them all visible.
                if (mShowAll ||
                    (action.Type != PlayerActionType.InstallCorp &&
                     action.Type != PlayerActionType.InstallRunner &&
                     action.Type != PlayerActionType.PlayEventOrOp &&
                     action.Type != PlayerActionType.Rez &&
                     action.Type != PlayerActionType.Score &&
                     action.Type != PlayerActionType.TagTrash &&
                     action.Type != PlayerActionType.Advance &&
                     action.Type != PlayerActionType.Run &&
                     action.Type != PlayerActionType.BasicAccessTrash &&
                     action.Type != PlayerActionType.StealAccessedCard &&
                     action.Type != PlayerActionType.ReturnAccessedCard &&
                     action.Type != PlayerActionType.AutoPump &&
                     action.Type != PlayerActionType.AutoBreak &&
                     action.Type != PlayerActionType.AutoPumpAndBreak &&
                     action.Type != PlayerActionType.ClickForCredit &&
                     action.Type != PlayerActionType.ClickToDraw &&
                     action.Type != PlayerActionType.Purge &&
                     action.Type != PlayerActionType.ShakeTag &&
                     action.Type != PlayerActionType.PassPriority &&
                     action.Type != PlayerActionType.PassPrevention &&
                     !(action.Type == PlayerActionType.SelectTrigger && actions.Actions.Count(aa => aa.Type == PlayerActionType.SelectTrigger 
                                                                                                 && aa.Card1Id == action.Card1Id) == 1) &&
                     action.Type != PlayerActionType.Activate
                    ))
                {
                    // Highlights the button when it is the only action available.
                    if (actionsList.Count == 1)
                        GUI.color = Color.green;
                    if (GUILayout.Button(GetActionText(action, mLastGameState), buttonStyle))
                    {
                        ResponseSelected?.Invoke(new AvailableActionsResponse { ChosenAction = action });
                        // Stops drawing once an action is chosen.
                        return;
                    }
                    GUI.color = Color.white;
                }
            }
        }
        else if (mShowAll && mCurrentRequest is JackOutOrContinueDecisionRequest)
        {
            if (GUILayout.Button("Continue"))
            {
                ResponseSelected?.Invoke(new JackOutOrContinueDecisionResponse { Choice = JackOutDecision.Continue });
            }

            if (GUILayout.Button("Jack Out"))
            {
                ResponseSelected?.Invoke(new JackOutOrContinueDecisionResponse { Choice = JackOutDecision.JackOut });
                return;
            }
        }
        else if (mCurrentRequest is ChooseNextAccessRequest chooseRequest && mShowAll)
        {
            // KnownCard is never offered. The other choice types are labelled by their enum name.
            foreach (var type in chooseRequest.AvailableTypes)
            {
                if (type == NextAccessChoiceType.KnownCard)
                    continue;
                if (GUILayout.Button(type.ToString(), buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseNextAccessResponse { ChoiceType = type });
                }
            }
        }
        else
        {
            if (mCurrentRequest is SelectCardNameRequest cardNameReq)
            {
                // Names the field so that GUI.FocusControl can target it below.
                GUI.SetNextControlName("SearchTextField");
                mText = GUILayout.TextField(mText);
                // The search is lowercased, split on whitespace, and empty pieces are dropped. A
                // title matches only if it contains every piece in any order: "ab cd" matches "Cd
                // Ab X" but not "Ab X".
                var textPieces = mText.ToLower().Split().Where(t => t.Length > 0).ToArray();
                // An empty or blank search shows no buttons.
                if (textPieces.Any())
                {
                    // CardType.None turns off the type filter. Titles are de-duplicated so
                    // each name gets one button.
                    foreach (var name in mCardDatabase.GetSupportedCards().Where(ci => cardNameReq.CardTypeRestriction == CardType.None ||
                                cardNameReq.CardTypeRestriction == ci.Type).Select(ci => ci.Title).Distinct().ToList())
                    {
                        if (textPieces.All(t => name.ToLower().Contains(t)))
                        {
                            if (GUILayout.Button(name, buttonStyle))
                            {
                                ResponseSelected?.Invoke(new SelectCardNameResponse { Name = name });
                            }
                        }
                    }
                }

                // Focus is applied after the field exists in this pass, then the flag is cleared
                // so the player can click away.
                if (mSetFocusNextFrame)
                {
                    GUI.FocusControl("SearchTextField");
                    mSetFocusNextFrame = false;
                }
            }
            else if (mCurrentRequest is ChooseCardTypeRequest)
            {
                // Always offers the same nine card types, whatever the request holds.
                if (GUILayout.Button("Agenda", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Agenda});
                }

                if (GUILayout.Button("Asset", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Asset});
                }

                if (GUILayout.Button("Upgrade", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Upgrade});
                }

                if (GUILayout.Button("Ice", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.ICE});
                }

                if (GUILayout.Button("Operation", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Operation});
                }

                if (GUILayout.Button("Hardware", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Hardware});
                }

                if (GUILayout.Button("Program", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Program});
                }

                if (GUILayout.Button("Resource", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Resource});
                }

                if (GUILayout.Button("Event", buttonStyle))
                {
                    ResponseSelected?.Invoke(new ChooseCardTypeResponse { Choice = CardType.Event});
                }
            }
            else if (mCurrentRequest is ChooseCardsRequest cardsReq)
            {
                // Card ids are resolved through the snapshot passed to SetCurrentRequest.
                var cardsList = cardsReq.OptionIds.Select(id => mLastGameState.GetCardInstanceById(id)).ToList();
                // With duplicates allowed, each card is repeated MaxToChoose times so it can be
                // checked several times. For example, options A and B with a maximum of 3 give
                // A,A,A,B,B,B, and the response may repeat an id.
                if (cardsReq.AllowDuplicates)
                {
                    cardsList.Clear();
                    foreach (var card in cardsReq.OptionIds.Select(id => mLastGameState.GetCardInstanceById(id)))
                    {
                        for (int i = 0; i < cardsReq.MaxToChoose; i++)
                        {
                            cardsList.Add(card);
                        }
                    }
                }

                if (mShowAll)
                {
                    // Constraint path: each constraint has a weight per position in cardsList, and
                    // the checked cards' weights must sum within each constraint's range.
                    if (cardsReq.Constraints?.Count > 0)
                    {
                        var use = new int[cardsReq.Constraints.Count];

                        for (int cardIndex = 0; cardIndex < cardsList.Count; cardIndex++)
                        {
                            var card = cardsList[cardIndex];
                            // Shows the card with its weight for each constraint, such as "(1,0)"
                            // for two constraints.
                            var categoryWeights = string.Join(",", cardsReq.Constraints.Select(c => c.Weights[cardIndex].ToString()));
                            mSelected[cardIndex] = GUILayout.Toggle(mSelected[cardIndex], card + " (" + categoryWeights + ")", toggleStyle);
                            if (mSelected[cardIndex])
                            {
                                for (int ci = 0; ci < cardsReq.Constraints.Count; ci++)
                                {
                                    // Adds the checked card's weights into the running sum for
                                    // each constraint.
                                    use[ci] += cardsReq.Constraints[ci].Weights[cardIndex];
                                }
                            }
                        }

                        // Lists each constraint as "category: min - max" so the player can see the
                        // targets.
                        GUILayout.Label(string.Join(",", cardsReq.Constraints.Select(c => string.Format("{0}: {1} - {2}", c.Category, c.MinimumSum, c.MaximumSum))));
                        // Done is enabled only if every sum is within its inclusive range. For
                        // example, a range of 1 - 2 with a sum of 3 disables it.
                        var maxOk = true;
                        for (int i = 0; i < cardsReq.Constraints.Count; i++)
                        {
                            maxOk &= use[i] >= cardsReq.Constraints[i].MinimumSum &&
                                     use[i] <= cardsReq.Constraints[i].MaximumSum;
                        }
                        GUI.enabled = maxOk;
                        if (GUILayout.Button("Done"))
                        {
                            var response = new ChooseCardsResponse { ChosenCards = new List<int>() };
                            for (int i = 0; i < cardsList.Count; i++)
                            {
                                if (mSelected[i])
                                    response.ChosenCards.Add(cardsList[i].InstanceId);
                            }
                            ResponseSelected?.Invoke(response);
                        }
                        GUI.enabled = true;
                        // Returns so the plain card layouts below are not drawn as well.
                        return;
                    }
                }


                // Without show-all, only duplicate-allowing requests get card widgets.
                if (mShowAll || cardsReq.AllowDuplicates)
                {
                    var min = cardsReq.MinToChoose;
                    // A MaxToChoose of 0 means up to all options. For example, 0 with four options
                    // gives a max of 4.
                    var max = cardsReq.MaxToChoose == 0 ? cardsReq.OptionIds.Count : cardsReq.MaxToChoose;
                    if (min == 1 && max == 1)
                    {
                        // Exactly one card is required, so a click answers immediately.
                        foreach (var card in cardsList)
                        {
                            if (GUILayout.Button(card.ToString(), buttonStyle))
                            {
                                ResponseSelected?.Invoke(new ChooseCardsResponse
                                {
                                    ChosenCards = new List<int> { card.InstanceId }
                                });
                            }
                        }
                    }
                    else if (min == 0 && max == 1)
                    {
                        // An optional single pick: clicking a card sends it, and Done sends an
                        // empty choice.
                        foreach (var card in cardsList)
                        {
                            if (GUILayout.Button(card.ToString(), buttonStyle))
                            {
                                ResponseSelected?.Invoke(new ChooseCardsResponse
                                {
                                    ChosenCards = new List<int> { card.InstanceId }
                                });
                            }
                        }

                        if (GUILayout.Button("Done"))
                        {
                            ResponseSelected?.Invoke(new ChooseCardsResponse { ChosenCards = new List<int>() });
                            return;
                        }
                    }
                    else if (max > 1)
                    {
                        // Multi-pick with toggles. Done is enabled while the checked count is
                        // between min and max inclusive.
                        var used = 0;
                        for (int cardIndex = 0; cardIndex < cardsList.Count; cardIndex++)
                        {
                            var card = cardsList[cardIndex];
                            mSelected[cardIndex] = GUILayout.Toggle(mSelected[cardIndex], card.ToString(), toggleStyle);
                            if (mSelected[cardIndex])
                                ++used;
                        }
                        GUI.enabled = used >= min && used <= max;
                        if (GUILayout.Button("Done"))
                        {
                            var response = new ChooseCardsResponse { ChosenCards = new List<int>() };
                            for (int i = 0; i < cardsList.Count; i++)
                            {
                                if (mSelected[i])
                                    response.ChosenCards.Add(cardsList[i].InstanceId);
                            }
                            ResponseSelected?.Invoke(response);
                        }
                        GUI.enabled = true;
                    }
                
                }
            }
            else if (mCurrentRequest is SelectServerRequest serverRequest && mShowAll)
            {
                // Each server is resolved by id, and disabled options are greyed.
                for (int i = 0; i < serverRequest.OptionIds.Count; i++)
                {
                    var server = mLastGameState.GetServerById(serverRequest.OptionIds[i]);
                    GUI.enabled = serverRequest.EnabledOptions[i];
                    if (GUILayout.Button(server.ToString(), buttonStyle))
                    {
                        ResponseSelected?.Invoke(new SelectServerResponse { Choice = server.ServerId});
                        return;
                    }
                }
            }
            else if (mCurrentRequest is NumericDecisionRequest numRequest && (mShowAll || 
                (mLastGameState.WaitReason != WaitReason.Trace)))
            {
                // One button per integer from Minimum to Maximum inclusive; for example, 0..3
                // gives four buttons. Without show-all, nothing is drawn while the game waits on a
                // trace.
                for (int n = numRequest.Minimum; n <= numRequest.Maximum; n++)
                {
                    if (GUILayout.Button(n.ToString()))
                    {
                        ResponseSelected?.Invoke(new NumericDecisionResponse { Value = n });
                    }
                }
            }
            else if (mCurrentRequest is SelectCreditSourcesRequest credRequest)
            {
                // Built once with zero taken from each legal source, then kept across passes so
                // +/- clicks add up.
                if (mCreditAllocations == null)
                {
                    mCreditAllocations =
                        credRequest.LegalSources.Select(x => new CreditAllocationEntry
                            { Source = x, Amount = 0 }).ToList();
                }
                foreach (var allocation in mCreditAllocations)
                {
                    // Card sources show the card's text, and other sources show their type name.
                    var s = allocation.Source.Type == CreditSourceType.Card ? mLastGameState.GetCardInstanceById(allocation.Source.CardId).ToString() : allocation.Source.Type.ToString();
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(s);
                    // Disabling "-" at zero and "+" at the source's amount keeps each entry within
                    // 0..Source.Amount.
                    GUI.enabled = allocation.Amount > 0;
                    if (GUILayout.Button("-"))
                    {
                        allocation.Amount--;
                    }
                    GUI.enabled = true;
                    GUILayout.Label(allocation.Amount.ToString());
                    GUI.enabled = allocation.Amount < allocation.Source.Amount;
                    if (GUILayout.Button("+"))
                    {
                        allocation.Amount++;
                    }
                    GUI.enabled = true;
                    GUILayout.Label(" / " + allocation.Source.Amount);
                    GUILayout.EndHorizontal();
                }
                // Submit is enabled only when the total equals AmountToPay exactly. For example,
                // paying 3 from sources of 2 and 5 works as 2+1 or 0+3.
                GUI.enabled = mCreditAllocations.Sum(x => x.Amount) == credRequest.AmountToPay;
                if (GUILayout.Button("Submit"))
                {
                    // Every source is sent as a new CreditSource, including those with an amount
                    // of zero.
                    var entry = new List<CreditSource>();
                    foreach (var allocation in mCreditAllocations)
                    {
                        entry.Add(new CreditSource
                        {
                            Amount = allocation.Amount, CardId = allocation.Source.CardId, Type = allocation.Source.Type
                        });
                    }
                    ResponseSelected?.Invoke(new SelectCreditSourcesResponse
                        { ChosenSources = entry });
                    // Cleared so the next credit request starts from zero.
                    mCreditAllocations = null;
                }
                GUI.enabled = true;
            }
            else if (mCurrentRequest is OrderCardsRequest orderRequest)
            {
                // Copied once so UP/DN swaps accumulate across passes without changing the
                // request.
                if (mOrderedIds == null)
                {
                    mOrderedIds = new List<int>(orderRequest.CardIds);
                }
                for (int i = 0; i < mOrderedIds.Count; i++)
                {
                    GUILayout.BeginHorizontal();
                    // The button is drawn before the bounds check so every row keeps the same
                    // layout. UP on the first row and DN on the last do nothing.
                    if (GUILayout.Button("UP") && i > 0)
                    {
                        (mOrderedIds[i], mOrderedIds[i - 1]) = (mOrderedIds[i - 1], mOrderedIds[i]);
                    }

                    if (GUILayout.Button("DN") && i < mOrderedIds.Count - 1)
                    {
                        (mOrderedIds[i], mOrderedIds[i + 1]) = (mOrderedIds[i + 1], mOrderedIds[i]);
                    }
                    
                    // Rows are labelled by resolving each id through the stored game state.
                    GUILayout.Label(mLastGameState.GetCardInstanceById(mOrderedIds[i]).ToString());
                    GUILayout.EndHorizontal();
                }

                if (GUILayout.Button("Submit"))
                {
                    // Sends a copy of the order, then clears it so the next order request starts
                    // fresh.
                    ResponseSelected?.Invoke(new OrderCardsResponse { OrderedCardIds = mOrderedIds.ToList() });
                    mOrderedIds = null;
                }
            }
            else if (mCurrentRequest is GroupCardsRequest groupRequest)
            {
                // Creates one empty group per entry in MaxCardsPerGroup and puts every card into
                // the first group. Only the count of those entries is used here, and First()
                // throws if there are none.
                if (mGroupedIds == null)
                {
                    mGroupedIds = new List<List<int>>();
                    foreach (var i in groupRequest.MaxCardsPerGroup)
                    {
                        mGroupedIds.Add(new List<int>());
                    }

                    mGroupedIds.First().AddRange(groupRequest.CardIds);
                }

                // Moves between groups are recorded during the loop and applied after it, so no
                // group list changes while it is being iterated. toMoveUpJ holds the card's index
                // for both directions.
                var toMoveUpI = -1;
                var toMoveUpJ = -1;
                var toMoveDownI = -1;

                for (int i = 0; i < mGroupedIds.Count; i++)
                {
                    var currentGroup = mGroupedIds[i];
                    for (int j = 0; j < currentGroup.Count; j++)
                    {
                        GUILayout.BeginHorizontal();
                        // "-" sends the card to the previous group and "+" to the next one. The
                        // first and last groups ignore the move that would leave the range.
                        if (GUILayout.Button("-") && i > 0)
                        {
                            toMoveUpI = i;
                            toMoveUpJ = j;
                        }

                        if (GUILayout.Button("+") && i < mGroupedIds.Count - 1)
                        {
                            toMoveDownI = i;
                            toMoveUpJ = j;
                        }
                        
                        // Reordering inside a group swaps right away, since a swap keeps the count
                        // the loop relies on.
                        if (GUILayout.Button("^") && j > 0)
                        {
                            (currentGroup[j], currentGroup[j - 1]) = (currentGroup[j - 1], currentGroup[j]);
                        }

                        if (GUILayout.Button("V") && j < currentGroup.Count - 1)
                        {
                            (currentGroup[j], currentGroup[j + 1]) = (currentGroup[j + 1], currentGroup[j]);
                        }
                    
                        GUILayout.Label(mLastGameState.GetCardInstanceById(currentGroup[j]).ToString());
                        GUILayout.EndHorizontal();
                    }

                    // Draws a separator between groups but not after the last one.
                    if (i != mGroupedIds.Count - 1)
                    {
                        GUILayout.Label("------------------------------");
                    }
                }

                // The moved card is appended to the end of the neighbouring group. A downward move
                // is applied before an upward one.
                if (toMoveDownI != -1)
                {
                    var toMove = mGroupedIds[toMoveDownI][toMoveUpJ];
                    mGroupedIds[toMoveDownI].RemoveAt(toMoveUpJ);
                    mGroupedIds[toMoveDownI+1].Add(toMove);
                }

                if (toMoveUpI != -1)
                {
                    var toMove = mGroupedIds[toMoveUpI][toMoveUpJ];
                    mGroupedIds[toMoveUpI].RemoveAt(toMoveUpJ);
                    mGroupedIds[toMoveUpI-1].Add(toMove);
                }

                if (GUILayout.Button("Submit"))
                {
                    // ToList copies only the outer list; the inner group lists are the ones just
                    // edited. The working state is cleared afterwards.
                    ResponseSelected?.Invoke(new GroupCardsResponse { OrderedGroups = mGroupedIds.ToList() });
                    mGroupedIds = null;
                }
            }
        }
    }

    /// <summary>
    /// Builds a button label from the action type, resolving Card1Id, Card2Id and ServerId through
    /// the game state and using each object's ToString.
    /// </summary>
    private string GetActionText(AvailableActionModel action, ClientGameState gameState)
    {
        var card1 = gameState.GetCardInstanceById(action.Card1Id);
        var card2 = gameState.GetCardInstanceById(action.Card2Id);
        var server = gameState.GetServerById(action.ServerId);

        switch (action.Type)
        {
            case PlayerActionType.Activate:
                // Uses the card's ability text when the card has one for this AbilityId, and
                // otherwise shows the raw id.
                if (card1.AbilityTextMap.ContainsKey(action.AbilityId))
                    return $"Activate {card1}: {card1.AbilityTextMap[action.AbilityId]}";
                return $"Activate {card1}: New Style PA: {action.AbilityId}";
            
            case PlayerActionType.Advance:
                return $"Advance {card1}";
            
            case PlayerActionType.ClickForCredit:
                return "Click for credit";
            
            case PlayerActionType.PassPrevention:
                return "Pass Prevention";
            case PlayerActionType.PassPriority:
                return "Pass Priority";
            
            case PlayerActionType.Rez:
                return $"Rez {card1}";
            
            case PlayerActionType.ClickToDraw:
                return "Click to draw";
            
            case PlayerActionType.PlayEventOrOp:
                // Adds "on" and the second card when one is present.
                return $"Play {card1}" + (card2 != null ? $" on {card2}" : "");
            
            case PlayerActionType.Purge:
                return "Purge virus counters";
            
            case PlayerActionType.TagTrash:
                return $"Trash {card1}";
            
            case PlayerActionType.InstallRunner:
                return $"Install {card1}" + (card2 != null ? $" on {card2}" : "");
            
            case PlayerActionType.InstallCorp:
                // Hosting on a second card takes precedence. Otherwise a null server means a new
                // remote.
                if (card2 != null)
                    return $"Host {card1} on {card2}";
                else if (server == null)
                    return $"Install {card1} to new remote";
                else
                    return $"Install {card1} to {server}";
            
            case PlayerActionType.Run:
                return $"Run {server}";
            
            case PlayerActionType.ShakeTag:
                return "Shake Tag";
            
            case PlayerActionType.Score:
                return $"Score {card1}";
            
            case PlayerActionType.SelectTrigger:
                return $"Trigger {card1} ({action.TriggerId})";
            
            case PlayerActionType.Wish:
                return "Wish";
            
            case PlayerActionType.BasicAccessTrash:
                return "Trash Accessed Card (basic)";
            
            case PlayerActionType.StealAccessedCard:
                return "Steal Accessed Card";
            
            case PlayerActionType.ReturnAccessedCard:
                return "Return Accessed Card";
        }

        // Any type without a case, such as AutoPump, falls back to "???" plus the type name.
        return $"??? - {action.Type}";
    }

}
