/*
 * Plain holder pairing a found flag with a nullable timed value and a long absolute time, all set
 * by the constructor.
 */
namespace Assets.Scripts.CL
{
    public class ValueSearchResult
    {
        public bool Found;
        public NullableTimedValue TimedValue;
        public long AbsTime;

        public ValueSearchResult(bool found, NullableTimedValue timedValue, long absTime)
        {
            Found = found;
            TimedValue = timedValue;
            AbsTime = absTime;
        }
    }
}
