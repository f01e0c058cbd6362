/*
 * Holds a replay's random seed, both decks as string lists, and the recorded response strings.
 */
using System.Collections.Generic;
using UnityEngine;

public class Replay
{
    public int RandomSeed;
    public List<string> CorpDeck;
    public List<string> RunnerDeck;

    public List<string> ResponseStrings = new List<string>();
}
