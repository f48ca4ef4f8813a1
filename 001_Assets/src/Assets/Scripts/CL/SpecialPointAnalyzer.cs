/*
 * Searches a list of nullable samples for one kind of special point inside an inclusive index
 * window: a local extremum, an inflection, a corner, a jump between neighbours (break), or a
 * sample bordering a gap (time break). TryFindSpecialPoint picks the kind from ClampingParams in a
 * fixed priority order. Each search scans windowStart..windowEnd, collects candidate indices, and
 * returns the candidate closest to the target index as (true, index), or (false, -1) when there is
 * none. A null sample is never reported as a point, and a null at any sample that the extremum,
 * inflection or corner tests read disqualifies that candidate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public static class SpecialPointAnalyzer
    {
        /// <summary>
        /// Tolerance for float comparisons. Break search also uses it as the floor for step heights
        /// and the seed of their sum, so an average height is always positive and can be divided
        /// by.
        /// </summary>
        private const float EPSILON = 0.000001f;
        /// <summary>
        /// Neighbours within this many steps of a candidate extremum may equal it, which lets a
        /// plateau count. Neighbours farther away must be strictly beaten.
        /// </summary>
        private const int MAX_EXTREMA_AREA_SIDE = 2;
        /// <summary>
        /// Number of preceding step heights averaged into the baseline a break is measured against.
        /// It is also how far before windowStart the height collection starts.
        /// </summary>
        private const int HISTORY_FOR_BREAK = 6;

        /// <summary>
        /// Only the first enabled flag counts, in the order Extremums, Inflections, Corners,
        /// Breaks, TimeBreaks. The index argument only chooses among several candidates and need
        /// not lie inside the window. With no flag set, this throws.
        /// </summary>
        public static (bool, int) TryFindSpecialPoint(List<float?> values, int index, int windowStart, int windowEnd, ClampingParams clampingParams)
        {
            if (clampingParams.Extremums)
            {
                return TryFindExtremumsInWindow(values, index, windowStart, windowEnd, clampingParams);
            }
            if (clampingParams.Inflections)
            {
                return TryFindInflectionsInWindow(values, index, windowStart, windowEnd, clampingParams);
            }
            if (clampingParams.Corners)
            {
                return TryFindCornersInWindow(values, index, windowStart, windowEnd, clampingParams);
            }
            if (clampingParams.Breaks)
            {
                return TryFindBreaksInWindow(values, index, windowStart, windowEnd, clampingParams);
            }
            if (clampingParams.TimeBreaks)
            {
                return TryFindTimeBreaksInWindow(values, index, windowStart, windowEnd, clampingParams);
            }
            throw new Exception("Failed to resolve special point type for searching");
        }

        /// <summary>
        /// Each index is tested as a maximum first and as a minimum only if that fails, so the
        /// stored flag records which kind matched. The closest-point choice ignores that flag.
        /// </summary>
        private static (bool, int) TryFindExtremumsInWindow(List<float?> values, int index, int windowStart, int windowEnd, ClampingParams clampingParams)
        {
            var list = new List<(int, bool)>();
            if (clampingParams.UseThreshold)
            {
                for (int checkIndex = windowStart; checkIndex <= windowEnd; checkIndex++)
                {
                    if (IsLocalExtremumWithThreshold(values, checkIndex, clampingParams, true))
                    {
                        list.Add((checkIndex, true));
                        continue;
                    }

                    if (IsLocalExtremumWithThreshold(values, checkIndex, clampingParams, false))
                    {
                        list.Add((checkIndex, false));
                    }
                }
            }
            else
            {
                for (int checkIndex = windowStart; checkIndex <= windowEnd; checkIndex++)
                {
                    if (IsLocalExtremumNoThreshold(values, checkIndex, clampingParams, true))
                    {
                        list.Add((checkIndex, true));
                        continue;
                    }

                    if (IsLocalExtremumNoThreshold(values, checkIndex, clampingParams, false))
                    {
                        list.Add((checkIndex, false));
                    }
                }
            }

            if (list.Count <= 0)
            {
                return (false, -1);
            }
            
            if (list.Count == 1)
            {
                return (true, list[0].Item1);
            }

            int closestExtremum = FindClosestExtremum(list, index);
            return (true, closestExtremum);
        }

        private static bool IsLocalExtremumNoThreshold(List<float?> values, int index, ClampingParams clampingParams, bool findMax)
        {
            if (values[index] == null)
            {
                return false;
            }
			
            float currentValue = (float) values[index];
            if (CanBeExtremaOnSideNoThreshold(clampingParams, values, index, findMax, currentValue, true) == false)
            {
                return false;
            }

            return CanBeExtremaOnSideNoThreshold(clampingParams, values, index, findMax, currentValue, false);
        }

        private static bool IsLocalExtremumWithThreshold(List<float?> values, int index, ClampingParams clampingParams, bool findMax)
        {
            if (values[index] == null)
            {
                return false;
            }
			
            float currentValue = (float) values[index];
            if (CanBeExtremaOnSideWithThreshold(clampingParams, values, index, findMax, currentValue, true) == false)
            {
                return false;
            }

            return CanBeExtremaOnSideWithThreshold(clampingParams, values, index, findMax, currentValue, false);
        }

        /// <summary>
        /// Compares currentValue with up to WindowSize neighbours on one side, fewer near the list
        /// ends. Index 0 therefore passes its left side with no comparisons at all. Example with
        /// WindowSize 3 seeking a maximum in [1, 4, 5, 5, 2, 1, 0]: at index 3 the left side reads
        /// 5 (equal, allowed at distance 1), 4 and 1, and the right side reads 2, 1 and 0, so the
        /// point qualifies. Index 2 qualifies as well, so a plateau yields several candidates and
        /// the closest one wins.
        /// </summary>
        private static bool CanBeExtremaOnSideNoThreshold(ClampingParams clampingParams,
            List<float?> values, int index, bool findMax, float currentValue, bool leftSide)
        {
            int maxHeightDiff;
            if (leftSide)
            {
                maxHeightDiff = Mathf.Min(clampingParams.WindowSize, index);
            }
            else
            {
                int maxGraphIndex = values.Count - 1 - index;
                maxHeightDiff = Mathf.Min(clampingParams.WindowSize, maxGraphIndex);
            }

            for (int i = 1; i <= maxHeightDiff; i++)
            {
                float? valueFromWindow = leftSide ? values[index - i] : values[index + i];

                if (valueFromWindow == null)
                {
                    return false;
                }
                
                bool possibleArea = i <= MAX_EXTREMA_AREA_SIDE;
                
                if (findMax)
                {
                    if (IsLocalMaximaNoThreshold(possibleArea, currentValue, valueFromWindow) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    if (IsLocalMinimaNoThreshold(possibleArea, currentValue, valueFromWindow) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same walk as the no-threshold side check, but a neighbour that is not equal must be
        /// beaten by more than Threshold. Example with Threshold 0.5 seeking a maximum of 5: a
        /// neighbour of 4.6 fails (5 &lt;= 5.1) and 4.4 passes (5 &gt; 4.9). A neighbour of 5
        /// passes only within MAX_EXTREMA_AREA_SIDE steps.
        /// </summary>
        private static bool CanBeExtremaOnSideWithThreshold(ClampingParams clampingParams,
            List<float?> values, int index, bool findMax, float currentValue, bool leftSide)
        {
            int maxHeightDiff;
            if (leftSide)
            {
                maxHeightDiff = Mathf.Min(clampingParams.WindowSize, index);
            }
            else
            {
                int maxGraphIndex = values.Count - 1 - index;
                maxHeightDiff = Mathf.Min(clampingParams.WindowSize, maxGraphIndex);
            }

            for (int i = 1; i <= maxHeightDiff; i++)
            {
                float? valueFromWindow = leftSide ? values[index - i] : values[index + i];

                if (valueFromWindow == null)
                {
                    return false;
                }

                bool possibleArea = i <= MAX_EXTREMA_AREA_SIDE;
                if (findMax)
                {
                    if (IsLocalMaximaWithThreshold(clampingParams, possibleArea, currentValue, valueFromWindow) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    if (IsLocalMinimaWithThreshold(clampingParams, possibleArea, currentValue, valueFromWindow) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool IsLocalMaximaWithThreshold(ClampingParams clampingParams, bool possibleArea, float currentValue, float? valueFromWindow)
        {
            if (possibleArea == true)
            {
                if (AreEqual(currentValue, (float) valueFromWindow) == false &&
                    currentValue <= (float) valueFromWindow + clampingParams.Threshold)
                {
                    return false;
                }
            }
            else
            {
                if (currentValue <= (float) valueFromWindow + clampingParams.Threshold)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// canBeEqual is the inverse of possibleArea. Inside the area, a neighbour fails only if it
        /// is higher by more than EPSILON. Outside it, the neighbour fails unless it is lower by at
        /// least EPSILON.
        /// </summary>
        private static bool IsLocalMaximaNoThreshold(bool possibleArea, float currentValue, float? valueFromWindow)
        {
            if (IsLower(currentValue, (float) valueFromWindow, !possibleArea))
            {
                return false;
            }

            return true;
        }

        private static bool IsLocalMinimaWithThreshold(ClampingParams clampingParams, bool possibleArea, float currentValue, float? valueFromWindow)
        {
            if (possibleArea == true)
            {
                if (AreEqual(currentValue, (float) valueFromWindow) == false &&
                    currentValue >= (float) valueFromWindow - clampingParams.Threshold)
                {
                    return false;
                }
            }
            else
            {
                if (currentValue >= (float) valueFromWindow - clampingParams.Threshold)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of the maximum check, using IsLarger in place of IsLower.
        /// </summary>
        private static bool IsLocalMinimaNoThreshold(bool possibleArea, float currentValue, float? valueFromWindow)
        {
            if (IsLarger(currentValue, (float) valueFromWindow, !possibleArea))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only a strictly smaller distance replaces the best, so ties keep the earlier entry. The
        /// list is built in ascending index order, so with candidates 4 and 8 and a target of 6 the
        /// result is 4.
        /// </summary>
        private static int FindClosestExtremum(List<(int, bool)> list, int givenIndex)
        {
            int minDistance = int.MaxValue;
            int closestIndex = 0;
			
            foreach ((int extremumIndex, bool findMax) in list)
            {
                int currentDistance = Math.Abs(extremumIndex - givenIndex);
                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                    closestIndex = extremumIndex;
                }
            }

            return closestIndex;
        }

        private static (bool, int) TryFindInflectionsInWindow(List<float?> values, int index, int windowStart, int windowEnd, ClampingParams clampingParams)
        {
            List<int> foundPoints = new List<int>();
            for (int checkIndex = windowStart; checkIndex <= windowEnd; checkIndex++)
            {
                if (IsInflection(values, checkIndex, clampingParams))
                {
                    foundPoints.Add(checkIndex);
                }
            }

            return GetResult(index, foundPoints);
        }

        /// <summary>
        /// Takes second differences centred at index-1 and at index. That needs WindowSize+1
        /// samples on the left and WindowSize on the right, and the two bounds checks enforce this.
        /// A strict sign change counts; a product of zero does not. Example with WindowSize 1 in
        /// [0, 1, 3, 4, 4] at index 2: the difference at 1 is (3-1)-(1-0)=1 and at 2 is
        /// (4-3)-(3-1)=-1, so it is an inflection, and with Threshold 2 it still passes since
        /// |1-(-1)| = 2.
        /// </summary>
        private static bool IsInflection(List<float?> values, int index, ClampingParams clampingParams)
        {
            if (index < clampingParams.WindowSize + 1)
            {
                return false;
            }

            if (index > values.Count - 1 - clampingParams.WindowSize)
            {
                return false;
            }

            if (values[index] == null || values[index - 1] == null)
            {
                return false;
            }

            if (TryGetSecondDerivative(values, index - 1, clampingParams, out float secondDerivativeLeft) == false)
            {
                return false;
            }
            
            if (TryGetSecondDerivative(values, index, clampingParams, out float secondDerivativeRight) == false)
            {
                return false;
            }

            if (secondDerivativeLeft * secondDerivativeRight < 0)
            {
                if (clampingParams.UseThreshold)
                {
                    if (Mathf.Abs(secondDerivativeLeft - secondDerivativeRight) >= clampingParams.Threshold)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Computes (v[i+W]-v[i]) - (v[i]-v[i-W]) with W = WindowSize, so callers must keep i-W and
        /// i+W inside the list. It reports false and 0 when any of the three samples is null.
        /// </summary>
        private static bool TryGetSecondDerivative(List<float?> values, int index, ClampingParams clampingParams,
            out float secondDerivative)
        {
            float? functionValue = values[index];
            float? derivativeLeft = values[index - clampingParams.WindowSize];
            float? derivativeRight = values[index + clampingParams.WindowSize];
            if (functionValue == null || derivativeLeft == null || derivativeRight == null)
            {
                secondDerivative = 0f;
                return false;
            }

            float derivativeFirst = (float)(derivativeRight - functionValue);
            float derivativeSecond = (float)(functionValue - derivativeLeft);
            secondDerivative = derivativeFirst - derivativeSecond;
            return true;
        }

        /// <summary>
        /// Corner search needs a threshold; without one it logs an error and finds nothing.
        /// </summary>
        private static (bool, int) TryFindCornersInWindow(List<float?> values, int index, int windowStart, int windowEnd, ClampingParams clampingParams)
        {
            if (clampingParams.UseThreshold == false)
            {
                Debug.LogError("Can't search corner points without threshold");
                return (false, -1);
            }

            List<int> foundPoints = new List<int>();
            for (int checkIndex = windowStart; checkIndex <= windowEnd; checkIndex++)
            {
                if (IsCornerPoint(values, checkIndex, clampingParams))
                {
                    foundPoints.Add(checkIndex);
                }
            }
            
            return GetResult(index, foundPoints);
        }

        /// <summary>
        /// Compares the change of slope over the full window with the change over a smaller
        /// sub-window around the same point. The point qualifies when the full change is at least
        /// Threshold and the sub-window change is at least the share subWindowSize/WindowSize of
        /// it. In effect, the bend must sit close to the point rather than be spread across the
        /// window.
        /// </summary>
        private static bool IsCornerPoint(List<float?> values, int index, ClampingParams clampingParams)
        {
            if (index < clampingParams.WindowSize)
            {
                return false;
            }

            if (index > values.Count - 1 -  clampingParams.WindowSize)
            {
                return false;
            }

            if (clampingParams.WindowSize < 2)
            {
                Debug.LogError("window size must be greater than 2");
                return false;
            }

            int subWindowSize;
            // WindowSize 10 or more gives a 20% sub-window rounded to the nearest integer (12
            // gives 2, 13 gives 3). Sizes 5 to 9 give 2, and 2 to 4 give 1.
            if (clampingParams.WindowSize >= 10)
            {
                subWindowSize = Mathf.RoundToInt(clampingParams.WindowSize * 0.2f);
            }
            else if (clampingParams.WindowSize >= 5)
            {
                subWindowSize = 2;
            }
            else
            {
                subWindowSize = 1;
            }

            if (values[index] == null || values[index - clampingParams.WindowSize] == null 
                || values[index + clampingParams.WindowSize] == null 
                || values[index - subWindowSize] == null || values[index + subWindowSize] == null)
            {
                return false;
            }

            float valueDifferenceFull = (float) values[index] - (float) values[index - clampingParams.WindowSize];
            float valueDifferenceWindow = Mathf.Abs((float) values[index + clampingParams.WindowSize] 
                                                 - (float) values[index] - valueDifferenceFull);
            if (valueDifferenceWindow < clampingParams.Threshold)
            {
                return false;
            }

            float valueDifferenceFullSub = (float) values[index] - (float) values[index - subWindowSize];
            float valueDifferenceWindowSub = Mathf.Abs((float) values[index + subWindowSize] 
                                                    - (float) values[index] - valueDifferenceFullSub);
            
            // Example with WindowSize 5 (sub-window 2) in [0,0,0,0,0,0,1,2,3,4,5] at index 5: the
            // full change is |(5-0)-(0-0)| = 5, and the sub change is |(2-0)-(0-0)| = 2. The ratio
            // 2/5 equals the required 2/5, so the point is a corner whenever Threshold is at most
            // 5.
            float subWindowRatio = subWindowSize / (float) clampingParams.WindowSize;
            float differenceRatio = valueDifferenceWindowSub / valueDifferenceWindow;

            return differenceRatio >= subWindowRatio;
        }

        /// <summary>
        /// Collects absolute step heights |v[i]-v[i-1]| from HISTORY_FOR_BREAK steps before
        /// windowStart up to windowEnd. A step counts as a break when its height exceeds Threshold
        /// times the average of the preceding HISTORY_FOR_BREAK non-null heights. Because six
        /// earlier steps are needed, the earliest index that can be reported is 7.
        /// </summary>
        private static (bool, int) TryFindBreaksInWindow(List<float?> values, int index, int windowStart, int windowEnd, ClampingParams clampingParams)
        {
            if (clampingParams.UseThreshold == false)
            {
                Debug.LogError("Can't search breaks without threshold");
                return (false, -1);
            }

            List<float?> valueHeights = new List<float?>();
            List<float?> averageHeights = new List<float?>();

            // Heights start at index 1 because each one reads the previous sample.
            int heightsStart = windowStart - HISTORY_FOR_BREAK;

            if (heightsStart < 1)
            {
                heightsStart = 1;
            }

            // The EPSILON seed stays in the running sum, so every average sits very slightly above
            // the plain mean.
            float heightSum = EPSILON;
            int heightValuesCount = 0;
            
            int currentWindowSize = 0;

            for (int i = heightsStart; i <= windowEnd; i++)
            {
                if (values[i] == null || values[i - 1] == null)
                {
                    valueHeights.Add(null);
                }
                else
                {
                    float height = Mathf.Abs((float) values[i] - (float) values[i - 1]);

                    // Flat steps are raised to EPSILON so an all-flat history still averages above
                    // zero and the ratio stays finite.
                    if (height < EPSILON)
                    {
                        height = EPSILON;
                    }
                    
                    valueHeights.Add(height);
                    heightSum += height;
                    heightValuesCount++;
                }

                currentWindowSize++;

                // The first five heights only fill the history. From the sixth on, one average is
                // appended per height, so averageHeights[k] covers valueHeights[k..k+5]; null
                // heights are left out of both the sum and the count.
                if (currentWindowSize < HISTORY_FOR_BREAK)
                {
                    continue;
                }

                if (heightValuesCount == 0)
                {
                    averageHeights.Add(null);
                    continue;
                }
                
                averageHeights.Add(heightSum / heightValuesCount);

                // Drops the oldest height after its average is recorded, leaving the sum ready for
                // the next height to be added.
                int removedIndex = currentWindowSize - HISTORY_FOR_BREAK;
                if (valueHeights[removedIndex] != null)
                {
                    heightSum -= (float) valueHeights[removedIndex];
                    heightValuesCount--;
                }
            }
            
            List<int> foundPoints = new List<int>();
            // averageHeights[checkIndex - HISTORY_FOR_BREAK] covers the six heights just before
            // checkIndex, so a step is never averaged with itself. Example: six heights of 1
            // followed by a height of 4 give a ratio of about 4, which is flagged when Threshold
            // is below 4.
            for (int checkIndex = HISTORY_FOR_BREAK; checkIndex < valueHeights.Count; checkIndex++)
            {
                if (valueHeights[checkIndex] == null || averageHeights[checkIndex - HISTORY_FOR_BREAK] == null)
                {
                    continue;
                }

                float ratio = (float) valueHeights[checkIndex] / (float) averageHeights[checkIndex - HISTORY_FOR_BREAK];
                if (ratio > clampingParams.Threshold)
                {
                    // Maps back to the sample index, which is the later sample of the step.
                    foundPoints.Add(checkIndex + heightsStart);
                }
            }
            
            return GetResult(index, foundPoints);
        }

        /// <summary>
        /// Single-step threshold test. Index 0 has no previous sample and never qualifies.
        /// </summary>
        private static bool IsBreak(List<float?> values, int index, ClampingParams clampingParams)
        {
            if (index < 1)
            {
                return false;
            }

            if (values[index] == null || values[index - 1] == null)
            {
                return false;
            }

            float heightDifference = Math.Abs((float) values[index] - (float) values[index - 1]);
            return heightDifference >= clampingParams.Threshold;
        }

        /// <summary>
        /// Marks non-null samples that have a null neighbour. The list ends have only one
        /// neighbour, so they are handled before the loop. At index 0, a non-null sample followed
        /// by a null one counts. Lists of two or fewer samples return nothing when the window
        /// starts at 0.
        /// </summary>
        private static (bool, int) TryFindTimeBreaksInWindow(List<float?> values, int index, int windowStart, int windowEnd, ClampingParams clampingParams)
        {
            List<int> foundPoints = new List<int>();

            if (windowStart == 0)
            {
                if (values.Count > 2)
                {
                    if (values[0] != null && values[1] == null)
                    {
                        foundPoints.Add(0);
                    }

                    windowStart = 1;
                }
                else
                {
                    return (false, -1);
                }
            }
            
            // The last sample counts when it is non-null and either the list has fewer than 501
            // samples or the previous sample is null. The loop then stops one short of the end, so
            // IsTimeBreak is never asked for the final index.
            if (windowEnd == values.Count - 1)
            {
                if (values[windowEnd] != null && (values.Count < 501 || values[windowEnd - 1] == null))
                {
                    foundPoints.Add(windowEnd);   
                }

                windowEnd = values.Count - 2;
            }
            
            for (int checkIndex = windowStart; checkIndex <= windowEnd; checkIndex++)
            {
                if (IsTimeBreak(values, checkIndex))
                {
                    foundPoints.Add(checkIndex);
                }
            }
            
            return GetResult(index, foundPoints);
        }

        /// <summary>
        /// Reads both neighbours, so callers must keep index between 1 and Count-2.
        /// </summary>
        private static bool IsTimeBreak(List<float?> values, int index)
        {
            if(values[index] == null)
            {
                return false;
            }

            if (values[index - 1] == null)
            {
                return true;
            }

            return values[index + 1] == null;
        }

        /// <summary>
        /// With canBeEqual false, first must exceed second by more than EPSILON. With it true,
        /// first only has to be no lower than second by EPSILON or more, so near-equal values count
        /// as larger.
        /// </summary>
        private static bool IsLarger(float first, float second, bool canBeEqual)
        {
            if (canBeEqual == false)
            {
                return first - second > EPSILON;
            }

            return first - second > -EPSILON;
        }
        
        private static bool IsLower(float first, float second, bool canBeEqual)
        {
            if (canBeEqual == false)
            {
                return second - first > EPSILON;
            }

            return second - first > -EPSILON;
        }

        private static bool AreEqual(float first, float second)
        {
            return Math.Abs(first - second) < EPSILON;
        }
        
        /// <summary>
        /// Shared ending for inflection, corner, break and time-break searches. No points give
        /// (false, -1), one point is returned as is, and several go to FindClosestPoint.
        /// </summary>
        private static (bool, int) GetResult(int targetIndex, List<int> foundPoints)
        {
            if (foundPoints.Count <= 0)
            {
                return (false, -1);
            }
            
            if (foundPoints.Count == 1)
            {
                return (true, foundPoints[0]);
            }
            
            int newIndex = FindClosestPoint(foundPoints, targetIndex);
            return (true, newIndex);
        }

        /// <summary>
        /// Ties go to the point that comes first in list order. Time-break lists can add the last
        /// index before the loop's points, so that order is not always ascending.
        /// </summary>
        private static int FindClosestPoint(List<int> list, int givenIndex)
        {
            int minDistance = int.MaxValue;
            int closestIndex = 0;
			
            foreach (int pointIndex in list)
            {
                int currentDistance = Math.Abs(pointIndex - givenIndex);
                if (currentDistance < minDistance)
                {
                    minDistance = currentDistance;
                    closestIndex = pointIndex;
                }
            }

            return closestIndex;
        }
    }
}
