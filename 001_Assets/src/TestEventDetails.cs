/*
 * Tracks one test display as an auto-committing event. Each outcome or wrong answer is logged as
 * an occasion numbered by a running attempt counter. The event type starts as ShowTest and ends as
 * CompleteTest, GiveUpTest, FailTest or ShowBlockedTest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TestEventDetails : AutoCommitDetails
{
    [SerializeField] private bool flipped = false;
    [SerializeField] private List<TestOccasion> occasions;
    [SerializeField] private int attemptsCount = 0;

    public override string Json
    {
        get
        {
            return JsonUtility.ToJson(this);
        }
    }

    public TestEventDetails(String id) : base(UserEventType.EventType.ShowTest, id)
    {
        occasions = new List<TestOccasion>();
    }

    public void AddOccasion(TestEvent testEvent)
    {
        // The pre-increment numbers occasions from 1. Every occasion, including Complete and
        // GiveUp, takes an attempt number.
        occasions.Add(new TestOccasion(++attemptsCount, testEvent.ToString(), null));
    }

    public void AddWrongAnswer(List<string> answer)
    {
        // Answers are joined with ", "; for example ["a", "b"] becomes "a, b".
        occasions.Add(new TestOccasion(++attemptsCount, TestEvent.WrongAnswer.ToString(), String.Join(", ", answer.ToArray())));
    }

    public void Complete()
    {
        AddOccasion(TestEvent.Complete);
        _type = UserEventType.EventType.CompleteTest;
    }

    public void GiveUp()
    {
        AddOccasion(TestEvent.GiveUp);
        _type = UserEventType.EventType.GiveUpTest;
    }

    /// <summary>
    /// Finalizes at once; the type changes only when the test is blocked.
    /// </summary>
    public void FlippedTest(Boolean isBlocked)
    {
        flipped = true;

        if (isBlocked)
            _type = UserEventType.EventType.ShowBlockedTest;

        Finilize();
    }

    public void FinishTest()
    {
        // Any type other than GiveUpTest or CompleteTest becomes FailTest.
        _type = _type == UserEventType.EventType.GiveUpTest || _type == UserEventType.EventType.CompleteTest
            ? _type
            : UserEventType.EventType.FailTest;

        Finilize();
    }
}

[Serializable]
public class TestOccasion : Occasion
{
    [SerializeField] internal Int32 attempt;
    [SerializeField] internal String answer;

    public TestOccasion(Int32 attempt, String type, String answer = null) : base(type)
    {
        this.attempt = attempt;
        this.answer = answer;
    }
}
