/*
 * Names three checker test cases, numbered from zero in declaration order.
 */
using UnityEngine;

namespace UtilityClass.Checkers.Tests
{
    public enum CheckerTestsTypes
    {
        CorrectIdleSpeech,
        CorrectSpeechInTaskAndIdle0,
        FieldAnswerSpeechTest
    }
}
