/*
 * Kinds of speech: test, fact or simple.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum SpeechType
{
    Test,
    Fact,
    Simple
}
