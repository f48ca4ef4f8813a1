/*
 * Derives per-test attempt limits and energy rewards: the base reward depends on whether the save
 * already holds a completion, and each failed attempt subtracts an equal share of the maximum
 * reward.
 */
using UnityEngine;


public static class TestDataExtension
{
    public static int AttemptsBeforeFailure(this TestData data)
    {
        switch (data.TestType)
        {
            case TestData.TestTypes.ComboTest:
            case TestData.TestTypes.ExampleTest:
                // One attempt per require entry.
                return data.ComboExampleRequireData().Length;
            case TestData.TestTypes.RightNowTest:
                // Half the idle count rounded up, e.g. 5 idle entries give 3 attempts.
                if (data.Idle.Count % 2 > 0)
                    return (data.Idle.Count / 2) + 1;
                return (data.Idle.Count / 2);
            case TestData.TestTypes.ForPicturesAnyRight:
            case TestData.TestTypes.SixPicturesAnyRight:
                return 5;
            case TestData.TestTypes.RemoveWrongFour:
            case TestData.TestTypes.RemoveWrongSix:
                return 4;
            default:
                // Fewer than three images allow one attempt; otherwise the limit is half the image
                // count rounded down plus one, e.g. 6 images give 4.
                if (data.Images.Count < 3)
                {
                    return 1;
                }

                return Mathf.FloorToInt(data.Images.Count / 2f) + 1;
        }
    }

    public static int CalculateEnergyRewardBeforeFail(this TestData testData)
    {
        TestCompletionData data = SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(testData.GetId());
        // The null-conditional comparison is false when no record exists, which gives the full
        // reward.
        if (data?.quantity >= 1)
        {
            return TestData.ENERGY_COMPLETED_TEST_TWICE;
        }
        
        return TestData.ENERGY_MAX_FROM_TEST;
    }

    public static int CalculateEnergyRewardAfterFail(this TestData testData, UsedTestData usedTest)
    {
        // The attempt-based penalty applies only when the used test record matches this test.
        if (usedTest.id == testData.GetId())
        {
            return testData.CalculateEnergyRewardFromAttempts(usedTest.attemptsNum);
        }

        return testData.CalculateEnergyRewardBeforeFail();
    }

    public static int CalculateEnergyRewardFromAttempts(this TestData testData, int attempts)
    {
        int maxEnergyReward = CalculateEnergyRewardBeforeFail(testData);
        // The penalty per attempt is ceil(15 / limit); e.g. a limit of 4 costs 4 per attempt, so 2
        // attempts against a reward of 15 leave 7, and negative results clamp to 0.
        int energyPenaltyPerFail = (Mathf.CeilToInt(TestData.ENERGY_MAX_FROM_TEST / (float) testData.AttemptsBeforeFailure())) * attempts;
        int energyAfterPenalties = maxEnergyReward - energyPenaltyPerFail;
        if (energyAfterPenalties >= 0)
            return energyAfterPenalties;
        
        return 0;
    }
}
