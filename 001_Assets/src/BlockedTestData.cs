/*
 * Plain data holder for a test's block state: id, blocked flag, attempt count, starting energy and
 * unblock time, all set through the constructor.
 */
using System;

public class BlockedTestData
{
    internal string id;

    internal bool blocked;

    internal int attemptsNum;

    internal int startEnergyNum;

    internal DateTime unBlockTime;

    public BlockedTestData(string id, bool blocked, int attemptsNum, DateTime unBlockTime, int startEnergyNum)
    {
        this.id = id;
        this.blocked = blocked;
        this.attemptsNum = attemptsNum;
        this.startEnergyNum = startEnergyNum;
        this.unBlockTime = unBlockTime;
    }
}
