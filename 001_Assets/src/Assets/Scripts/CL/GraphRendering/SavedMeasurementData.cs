using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    /// <summary>
    /// Keeps the time span of a loaded session and the bookkeeping for the current chunk of
    /// condensed points.
    /// </summary>
    public class SavedMeasurementData
    {
        /// <summary>
        /// Используется в том случае, если смержить не удается все точки в бакете
        /// Нужно, чтобы точки не перескакивали, а двигались плавно
        /// Вызывается в методе MapValues
        /// </summary>
        public int OffsetFromLastPointInCurrentChunk { get; private set; }

        /// <summary>
        /// A negative result is only logged, not corrected.
        /// </summary>
        public void ChangeOffset(int change)
        {
            OffsetFromLastPointInCurrentChunk += change;
            if (OffsetFromLastPointInCurrentChunk < 0)
            {
                Debug.LogError("Negative OffsetFromLastPointInCurrentChunk!!!");
            }
        }
        public void SetOffset(int offset)
        {
            OffsetFromLastPointInCurrentChunk = offset;
            if (OffsetFromLastPointInCurrentChunk < 0)
            {
                Debug.LogError("Negative OffsetFromLastPointInCurrentChunk!!!");
            }
        }

        public long LeftbucketBorderTime { get; private set; }
        public long RightbucketBorderTime { get; private set; }
        public long BucketLengthInMS => RightbucketBorderTime - LeftbucketBorderTime;
        
        public long MaxTimeTotal { get; private set; }
        public long MinTimeTotal { get; }
        
        //Время ДоРайтбакетБорда, не включительно, достаточное для отображения всех точек по изначальному индексу,
        //Например, если при изначальном индексе страт был 84324887, а его удалось смержить на 84324891, то время 84324887 - невключительное
        //Нужно для проверки наступления следующего бакета так, чтобы индексы точек не начинались разделены лишь 4 мс.
        public long MaxTotalDiscretizedTime { get; private set; }

        public void SetCalculatedMaxTotalDiscretizedTime(long time)
        {
            MaxTotalDiscretizedTime = time;
        }

        /// <summary>
        /// Rounds the end time to the next multiple of MsForPoint from the start. For example, span
        /// 1030 with 100 ms per point gives a remainder of 30, so the result is max − 30 + 100.
        /// </summary>
        public long GetMaxTimeTotalDiscretized(GraphTimeWindowHolder windowHolder, bool isLive)
        {
            if (isLive)
            {
                // 360 is ms shift required by backend
                // % operator calculates remainder of division, and when we get remainder, we could calculate when point should appear
                long remainder = (windowHolder.MeasurementStopTime - 360 - windowHolder.MeasurementStartTime) % windowHolder.MsForPoint;
                return windowHolder.MeasurementStopTime - 360 - remainder;
            }
            
            long remainderUnique = (MaxTimeTotal - MinTimeTotal) % windowHolder.MsForPoint;
            return MaxTimeTotal - remainderUnique + windowHolder.MsForPoint;
        }
        

        public SavedMeasurementData(long minTime, long maxTime)
        {
            MinTimeTotal = minTime;
            MaxTimeTotal = maxTime;
            OffsetFromLastPointInCurrentChunk = 0;
        }

        public void SetBucketBorders(long leftTime, long rightTime)
        {
            LeftbucketBorderTime = leftTime;
            RightbucketBorderTime = rightTime;
        }
    }
}
