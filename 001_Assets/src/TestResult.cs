/*
 * The outcome of one test run: the pass flag, attempts, mark, test id, status and the given
 * answers. The constructor copies the answer list into a new list and uses an empty list for null.
 */
using System.Collections.Generic;

public class TestResult
{
    public enum Status
    {
        Passed,
        Failed,
        GiveUp
    }

    public bool passed;
    public int attempts;
    public float mark;
    public readonly string id;
    public readonly Status status;
    public List<string> answer;

    public TestResult(bool passed, int attempts, float mark, string id, Status status, List<string> answer = null)
    {
        this.passed = passed;
        this.attempts = attempts;
        this.mark = mark;
        this.id = id;
        this.status = status;
        this.answer = answer != null ? new List<string>(answer) : new List<string>();
    }
}
