/*
 * Shows one sensor packet at a time instead of a fully preloaded series. A time lookup or scroll
 * gets a SensorTimedPacket from valuesHolder. Its values are linearly resampled to
 * POINTS_ON_SCREEN_FIXED points and paired with evenly spaced absolute times that start at the
 * packet's Time, and then the line is redrawn. displayingPacket is the shared state, and both
 * lookup methods skip the work when the found packet has the same Time as the current one. Several
 * time conversions assume 500 points on screen.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL;
using Assets.Scripts.CL.GraphRendering;
using UnityEngine;
using System.Linq;

/// <summary>
/// Отрисовывает не полный заранее загруженный SensorData, а по точке в несколько кадров со сменой packet'а и значений.
/// </summary>
public abstract class PacketGraphRenderer : GraphRendererReal
{
    /// <summary>
    /// Null until the first packet is found, and GetValueByPointIndex reads it without checking.
    /// </summary>
    protected SensorTimedPacket displayingPacket;
    public SensorTimedPacket GetDisplayingPacket()
    {
        return displayingPacket;
    }

    public override bool IsPacket => true;

    protected void AfterValuesMappedDrawAll()
    {
        UpdatePointsAndDrawLine(false);
    }

    /// <summary>
    /// Update packet by time
    /// </summary>
    public void TryUpdatePacketByTime(long absTime, long relTime)
    {
        // Live graphs search by absolute time and the others by relative time. Unlike
        // ScrollToTime, this passes saveIndex false.
        bool useLiveSearch = Type == ValueTypes.Live;
        var sessionReady = valuesHolder.TryGetPacketByTime(absTime: absTime, relTime: relTime, useAbsTime: useLiveSearch, saveIndex: false, isLive: useLiveSearch);
        if(sessionReady.Item1 == false)
            return;
        
        //if packet is equals now, than - no reason to update
        if(displayingPacket != null && displayingPacket.Time == sessionReady.Item2.Time)
            return;
        
        displayingPacket = sessionReady.Item2;
        // Old values are cleared first so that the new packet's points replace them instead of
        // being appended.
        ClearAllValueCollections();
        AddValuesOfDisplayingPacket();
        synchronizer.UpdateTools();
        // The redraw is forced because a new packet must reach the line even if MapValues reports
        // no change.
        Redraw(forceUpdatePoints:true);
    }

    protected void AddValuesOfDisplayingPacket()
    {
        var resampledValues = Resample(displayingPacket.Values, POINTS_ON_SCREEN_FIXED);
        AddValueRangeToShow(resampledValues);

        List<long> timeRange = GetTimesForPacket();
        AddTimeRangeToShow(timeRange);
    }

    private List<float> Resample(List<float> input, int targetCount)
    {
        int originalCount = input.Count;

        // On empty input or a matching count, the same list instance is returned, not a copy.
        if (originalCount == 0 || originalCount == targetCount)
            return input;

        var output = new List<float>(targetCount);
        // Output ends line up with input ends. Example: 3 inputs to 5 outputs gives scale 0.5, so
        // i=1 gives pos 0.5 and blends input[0] and input[1] half and half, and i=4 gives pos 2
        // and takes input[2].
        float scale = (originalCount - 1) / (float)(targetCount - 1);

        for (int i = 0; i < targetCount; i++)
        {
            float pos = i * scale;
            int index = Mathf.FloorToInt(pos);
            float t = pos - index;

            // At the last input there is no index+1, so that value is copied unchanged. A single
            // input therefore fills every output.
            if (index >= originalCount - 1)
                output.Add(input[originalCount - 1]);
            else
            {
                float value = Mathf.Lerp(input[index], input[index + 1], t);
                output.Add(value);
            }
        }

        return output;
    }
    
    private List<long> GetTimesForPacket()
    {
        List<long> times = new List<long>();
        for(int t = 0; t < POINTS_ON_SCREEN_FIXED; t++)
        {
            // Example: Time 1000 and MsForPoint 20 give 1000, 1020, 1040 and so on.
            times.Add(displayingPacket.Time + t * graphTimeWindowHolder.MsForPoint);
        }
        return times;
    }

    protected override void FullRedraw()
    {
        Redraw(true);
    }

    protected Action OnMappedFullRedraw = () => { };

    protected void Redraw(bool forceUpdatePoints)
    {
        // MapValues is evaluated first, so mapping still runs when the redraw is forced.
        if (MapValues() || forceUpdatePoints)
        {
            line.UpdatePoints(mappedValues);
            line.ResetMeshSize();
            //в случае packet моде, если находимся не в паузе, то увеличвается экран и нужно обновить
            //мапинг ValueHorizontalText. 
            OnMappedFullRedraw();
        }
        else
        {
            // The callback fires even when no remap happened, so listeners update on every redraw.
            OnMappedFullRedraw();
        }
    }

    /// <summary>
    /// more navigate = Packet - middle navigation
    /// </summary>
    public override (bool, long) TryScrollPacketRenderer(bool toFuture)
    {
        // Packet scrolling is disabled in pairs mode.
        if (fromPairsModeEnabled)
        {
           return (false, 0);
        }

        // Moves exactly one packet per call.
        return valuesHolder.TryScroll(toFuture ? 1 : -1);
    }
    
    public void ScrollToTime(long absTime)
    {
        bool useLiveSearch = Type == ValueTypes.Live;
        var sessionReady = valuesHolder.TryGetPacketByTime(absTime: absTime, relTime: -1, useAbsTime: true, saveIndex: true, isLive: useLiveSearch);
        if(sessionReady.Item1 == false)
            return;
        
        //if packet is equals now, than - no reason to update
        if(displayingPacket != null && displayingPacket.Time == sessionReady.Item2.Time)
            return;
        
        displayingPacket = sessionReady.Item2;
        ClearAllValueCollections();
        AddValuesOfDisplayingPacket();
        synchronizer.UpdateTools();
        Redraw(forceUpdatePoints:true);
    }

    protected override (bool, int, int) TryGetIndexesForTimesSearch(float yRatio, List<float> times, List<(float, float)> timeRanges)
    {
        // Always searches the full fixed range from 0 to 500, whatever arguments are passed.
        return (true, 0, 500);
    }

    /// <summary>
    /// only for 500 points
    /// </summary>
    protected override float GetEntryTimeInSecByTimeIndex(int timeIndex)
    {
        // Example: MsOnScreen 10000 gives 20 ms per index, so index 250 gives 5000 ms, which
        // MS_TO_SEC converts to seconds.
        return graphTimeWindowHolder.MsOnScreen / 500f * MS_TO_SEC * timeIndex;
    }

    public override float AbsTimeToSessionSeconds(long absTime)
    {
        // IndexOf returns -1 when absTime is not among the times being shown.
        var itemIndex = timesToShow.IndexOf(absTime);
        if (itemIndex > 0)
        {
            return GetEntryTimeInSecByTimeIndex(itemIndex);
        }
        else
        {
            Debug.LogError("failed to convert time");
            return 0f;
        }
    }

    /// <summary>
    /// only for 500 points
    /// </summary>
    protected override long GetEntryTimeMSByTimeIndex(int timeIndex)
    {
        // Same spacing as the seconds version, kept in milliseconds and rounded to a whole number.
        return Mathf.RoundToInt(graphTimeWindowHolder.MsOnScreen / 500f * timeIndex);
    }

    public override (ListSpan<long>, ListSpan<float?>) GetPointsOnScreen()
    {
        //for values == 0 and packet == null.
        //На момент запроса может отсутствовать packet, если пользователь запустил просмотр не с начала.
        if(valuesToShow.Count == 0)
            return (new ListSpan<long>(), new ListSpan<float?>());
        
        //this because, in packets mode max count of points 500
        ListSpan<long> times =
            new ListSpan<long>(graphTimeWindowHolder.RelTimesMS, 0, graphTimeWindowHolder.RelTimesMS.Count);
        // Both spans cover the whole lists: relative times come from the window holder and values
        // from valuesToShow.
        ListSpan<float?> values =
            new ListSpan<float?>(valuesToShow, 0, valuesToShow.Count);
        return (times, values);
    }

    public override (long, float, float) GetValueByPointIndex(int pointIndex)
    {
        // Absolute time uses the same MsForPoint spacing as GetTimesForPacket. Relative seconds
        // use the 500-point rule, and the stored value is assumed not to be null.
        var pointTimeAbs = displayingPacket.Time + pointIndex * graphTimeWindowHolder.MsForPoint;
        var pointTimeRelSec = (float)graphTimeWindowHolder.MsOnScreen * pointIndex / 500f * MS_TO_SEC;
        var pointValue = valuesToShow[pointIndex];
        return (pointTimeAbs, pointTimeRelSec, pointValue.Value);
    }
}
