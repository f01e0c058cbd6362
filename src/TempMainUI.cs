/*
 * Debug overlay drawn with Unity's immediate-mode OnGUI from the last ClientGameState passed to
 * Populate. Nothing is drawn until a state has been supplied. Each GUI pass then draws a
 * scrollable "Game Log" window on the right 15% of the screen and a hand-count label near the top.
 * AddLogMessages appends lines to the log and scrolls it to the end. GetSubheader and
 * GetWaitMessage turn the state's WaitReason and WaitPlayer into status strings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Netrunner.Client;
using Netrunner.Cards;
using UnityEngine;
using UnityEngine.Assertions;
using JsonConverter = Newtonsoft.Json.JsonConverter;

public class TempMainUI : MonoBehaviour
{
    /// <summary>
    /// Every accumulated line is laid out again on each GUI pass.
    /// </summary>
    List<string> mGameLogMessages = new List<string>();
    PlayerSide mViewSide;
    ClientGameState mGameState;
    /// <summary>
    /// Scroll offset of the log. GUILayout returns the user's scrolling each pass and it is stored
    /// back here.
    /// </summary>
    private Vector2 _gameLogScrollPos;
    
    public void Populate(ClientGameState gameState)
    {
        mGameState = gameState;
    }

    public void SetViewSide(PlayerSide side)
    {
        mViewSide = side;
    }

    private void OnGUI()
    {
        // OnGUI can run before Populate; without a state it draws nothing.
        if (mGameState == null) return;
        Rect gameLogWindow = new Rect(Screen.width * 0.85f, 0, Screen.width * 0.15f, Screen.height);
        // Window id 1 identifies this window to IMGUI, and GameLogFunc lays out its contents.
        GUI.Window(1, gameLogWindow, GameLogFunc, "Game Log");
        var runnerLink = mGameState.RunnerBaseLink;
        var usedRunnerMemory = mGameState.UsedRunnerMemory;
        var maxRunnerMemory = mGameState.MaxRunnerMemory;
        var encounteredCard = mGameState.EncounteredCard;
        var coreDamage = mGameState.CoreDamage;
        var tags = mGameState.Tags;
        var runnerHandSize = mGameState.Grip.Count;
        var runnerCredits = mGameState.RunnerCredits;
        var hq = mGameState.HQHand;
        var corpCredits = mGameState.CorpCredits;
        var corpClicks = mGameState.CorpRemainingClicks;
        var runnerClicks = mGameState.RunnerRemainingClicks;
        var publicTrash = mGameState.Heap;
        var badPublicity = mGameState.BadPublicity;
        var encounterState = mGameState.EncounterState;
        var hqHandSize = mGameState.HQHand.Count;
        var handSize = "";
        // The label shows the opposing side's hand count: a corp viewer sees the runner's grip
        // size and a runner viewer sees the HQ size. For any other side the text stays empty.
        if (mViewSide == PlayerSide.Corporation)
        {
            handSize = $"Cards:" + runnerHandSize + "  ";
        }
        if (mViewSide == PlayerSide.Runner)
        {
            handSize = $"Cards:" + hqHandSize + "  ";
        }
        Rect handSizeRect = new Rect(Screen.width * 0.4f, Screen.height - 20, 1000, 20);
        Rect handSizeRect2 = new Rect(Screen.width * 0.11f, 0, 1000, 20);
        if (mViewSide == PlayerSide.Corporation)
        {
            GUI.Label(handSizeRect2, handSize);
        }
        else
        {
            GUI.Label(handSizeRect2, handSize);
        }
    }

    void RunWindowFunc(int windowID)
    {
        GUILayoutOption[] options = new []{GUILayout.Height(Screen.height*0.075f), GUILayout.MinWidth(Screen.height*0.075f)};
        if (mGameState.RunServer != null)
        {
            if (mGameState.EncounterState != EncounterState.None)
            {
                var card = mGameState.EncounteredCard;
                for (int i = 0; i < card.Subroutines.Count; i++)
                {
                    // BrokenSubroutines is read at the same index as card.Subroutines: broken
                    // subroutines are drawn green and unbroken ones red. This happens only during
                    // a run with an active encounter.
                    if (mGameState.BrokenSubroutines[i])
                    {
                        GUI.color = Color.green;
                    }
                    else
                    {
                        GUI.color = Color.red;
                    }

                    GUILayout.Label("->"+card.Subroutines[i]);
                    // GUI.color is shared IMGUI state, so it is reset after each label to keep
                    // later controls from being tinted.
                    GUI.color = Color.white;
                }
            }
        }
    }

    string GetSubheader()
    {
        var turnState = mGameState.TurnState;
        var runState = mGameState.RunState;
        var priorityState = mGameState.PriorityState;
        var matchState = mGameState.MatchState;
        var corpScore = mGameState.CorpScore;
        var runnerScore = mGameState.RunnerScore;
        // WaitReason is checked in a fixed order and the first match wins. A Click wait whose
        // player is neither side, or any reason not listed, falls through to "???".
        if (mGameState.WaitReason == WaitReason.Discard)
        {
            return "Discard";
        }
        if (mGameState.WaitReason == WaitReason.TimingWindow)
        {
            return $"Timing Window... {runState} - {turnState}";
        }
        if (mGameState.WaitReason == WaitReason.Click)
        {
            if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return $"Corp is taking actions...";
            }
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return $"Runner is taking actions...";
            }
        }
        if (mGameState.WaitReason == WaitReason.Trace)
        {
            return "Trace";
        }
        if (mGameState.WaitReason == WaitReason.PreventionWindow)
        {
            return $"Prevention Window";
        }
        return "???";
    }

    string GetWaitMessage()
    {
        var turnState = mGameState.TurnState;
        var runState = mGameState.RunState;
        var priorityState = mGameState.PriorityState;
        // Reasons tied to a player fall through to the generic "Waiting..." when WaitPlayer is
        // neither side.
        if (mGameState.WaitReason == WaitReason.TimingWindow)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to pass...";
            }
            if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to pass...";
            }
        }
        if (mGameState.WaitReason == WaitReason.Trace)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to trace...";
            }
            if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to trace...";
            }
        }
        if (mGameState.WaitReason == WaitReason.JackOut)
        {
            return "Waiting for runner to jack out or continue...";
        }
        if (mGameState.WaitReason == WaitReason.AccessAction)
        {
            return "Waiting for runner to act on accessed card...";
        }
        if (mGameState.WaitReason == WaitReason.ChooseAccess)
        {
            return "Waiting for runner to access card...";
        }
        if (mGameState.WaitReason == WaitReason.EffectChoice)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to make effect choices...";
            }
            if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to make effect choices...";
            }
        }
        if (mGameState.WaitReason == WaitReason.Discard)
        {
            if (mGameState.WaitPlayer == PlayerSide.Runner)
            {
                return "Waiting for runner to discard...";
            }
            if (mGameState.WaitPlayer == PlayerSide.Corporation)
            {
                return "Waiting for corp to discard...";
            }
        }
        return "Waiting...";
    }

    void GameLogFunc(int windowID)
    {
        // BeginScrollView returns the position after user input; storing it keeps the scroll
        // between frames.
        _gameLogScrollPos = GUILayout.BeginScrollView(_gameLogScrollPos);
        foreach (var msg in mGameLogMessages)
        {
            GUILayout.Label(msg);
        }
        GUILayout.EndScrollView();
    }

    public void AddLogMessages(List<string> gameLogEvents)
    {
        mGameLogMessages.AddRange(gameLogEvents);
        // The scroll view clamps an infinite offset to the bottom, so new messages come into view
        // on the next draw.
        _gameLogScrollPos.y = Mathf.Infinity;
    }
}
