/*
 * Saved completion record for a test: it extends the item id and quantity pair with the answer
 * time string, the cool-down and block flags, and an attempt count.
 */
using System;

[Serializable]
public class TestCompletionData : ThingData
{
    public string answeringDateTime;
    public bool minimizeCoolDown;
    public bool blockedTest;
    public int attempts;

    public TestCompletionData(string itemId, int quantity, string dataTime, bool minimizeCoolDown, bool blockedTest, int attempts) : base(itemId, quantity)
    {
        answeringDateTime = dataTime;
        this.minimizeCoolDown = minimizeCoolDown;
        this.blockedTest = blockedTest;
        this.attempts = attempts;
    }
}
