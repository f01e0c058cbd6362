/*
 * Holds a message string together with a delay value in milliseconds.
 */
using UnityEngine;

public class MessageWithArtificialDelay
{
    public float DelayInMs;
    public string MessageString;
}
