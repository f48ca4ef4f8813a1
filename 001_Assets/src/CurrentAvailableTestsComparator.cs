/*
 * Orders pairs of test id and test data with a chain of tie-breakers, where each step runs only
 * when the earlier ones tie. The steps are: whether the id is in the repository's available tests,
 * then whether the test is blocked with attempts still counted, then the energy reward, then
 * whether its required cards are in the save. All state is read from the TestsRepository,
 * TestController and SaveController singletons at the moment of comparison, so the order can
 * change between sorts.
 */
using System.Collections.Generic;

public class CurrentAvailableTestsComparator : IComparer<KeyValuePair<string, TestData>>
{
    public int Compare(KeyValuePair<string, TestData> x, KeyValuePair<string, TestData> y)
    {
        if (x.Key == y.Key)
        {
            return 0;
        }

        //проверяет есть ли на устройстве тест, который долен быть добавлен в список текущих
        if (!TestsRepository.Instance.AvailableTests.ContainsKey(x.Key))
        {
            if (!TestsRepository.Instance.AvailableTests.ContainsKey(y.Key))
            {
                return 0;
            }

            // Only x is missing from the available tests, so x ranks below y. Two missing tests
            // tie.
            return -1;
        }

        if (!TestsRepository.Instance.AvailableTests.ContainsKey(y.Key))
        {
            return 1;
        }

        

        bool xBlocked = TestController.Instance.BlockedTest(x.Value._id);
        bool xNullAttempts = TestController.Instance.NullAttemptsTest(x.Value._id);

        bool yBlocked = TestController.Instance.BlockedTest(y.Value._id);
        bool yNullAttempts = TestController.Instance.NullAttemptsTest(y.Value._id);

        // A test that is blocked but not NullAttemptsTest ranks below a test that is unblocked or
        // failed. Between two such blocked tests, the earlier unBlockTime ranks higher: x
        // unblocking at 10:00 and y at 11:00 returns 1. These lookups assume both keys have
        // entries in TestsWithUsedAttempt.
        if (xBlocked && !xNullAttempts)
        {
            if (!yBlocked || TestController.Instance.FailedTest(y.Value._id))
            {
                return -1;
            }

            if (TestController.Instance.TestsWithUsedAttempt[x.Key].unBlockTime !=
                TestController.Instance.TestsWithUsedAttempt[y.Key].unBlockTime)
            {
                return TestController.Instance.TestsWithUsedAttempt[x.Key].unBlockTime <= TestController.Instance.TestsWithUsedAttempt[y.Key].unBlockTime ? 1 : -1;
            }
            return 0;
        }

        if (yBlocked && !yNullAttempts)
        {
            return 1;
        }

        // A higher energy reward ranks higher. For example, 10 against 5 returns 1, and equal
        // rewards fall through.
        int xEnergy = TestController.Instance.CalculateEnergyRewards(x.Value);
        int yEnergy = TestController.Instance.CalculateEnergyRewards(y.Value);
        if (xEnergy > yEnergy)
        {
            return 1;
        }

        if (yEnergy > xEnergy)
        {
            return -1;
        }

        // This is the last tie-breaker: a test whose Require cards are found in the save ranks
        // above one whose cards are not.
        bool xScoreToUnlock = SaveController.Instance.GameDataContainer.ContainsCardsInSave(x.Value.Require);
        bool yScoreToUnlock = SaveController.Instance.GameDataContainer.ContainsCardsInSave(y.Value.Require);

        if (xScoreToUnlock == yScoreToUnlock)
        {
            return 0;
        }

        return xScoreToUnlock ? 1 : -1;
    }
}
