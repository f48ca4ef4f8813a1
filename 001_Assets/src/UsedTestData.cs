/*
 * A per-test record of a used attempt: whether the test is blocked, the attempt count, the energy
 * at start and when the block ends.
 */
using System;

public class UsedTestData
{
    public string  id;
    public bool    blocked;
    public int     attemptsNum;
    /// <summary>
    /// -1 is only the field's default; the constructor always overwrites it.
    /// </summary>
    public int     startEnergyNum = -1;
    public DateTime unBlockTime   = new DateTime();

    public UsedTestData(string id, bool blocked, int attemptsNum, DateTime unBlockTime, int startEnergyNum)
    {
        this.id           = id;
        this.blocked      = blocked;
        this.attemptsNum  = attemptsNum;
        this.startEnergyNum = startEnergyNum;
        this.unBlockTime = unBlockTime;
    }
}
