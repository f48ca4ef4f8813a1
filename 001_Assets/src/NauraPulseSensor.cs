/*
 * Estimates pulse rate from raw samples by finding peaks and averaging the spacing between them.
 * Each update appends samples to the ring buffer. ParsePulse then takes up to MAXSAMPL of them,
 * places the samples left over from the previous call after them, and moves a candidate index
 * through the data, using SearchMax to find the nearest maxima on each side. Accepted peaks feed a
 * mean height, which rescales the raw samples written back to the buffer, and a mean spacing,
 * which gives the rate that is then smoothed over recent results. Search position, leftovers and
 * peak history persist between calls, so updates must arrive in order.
 */
using System.Collections.Generic;
using System.Linq;

public class NauraPulseSensor : NauraSensor
{
    private double LeftMax;
    private double RightMax;

    private double RightMinTime;
    private double LeftMinTime;

    private double Amax;
    private double Amin;
    public List<double> RateList { get => rateList; }
    private double APeakInt;

    private bool MaxArrUpdated;

    private int RightMaxIndex;
    private int RightMinIndex;
    private int loopIndex;
    private int im;

    private int LeftMaxIndex;
    private int LeftMinIndex;

    /// <summary>
    /// Sample margin around the candidate: the first candidate sits OFFSET from the end, and the
    /// loop stops once fewer than OFFSET samples lie before it.
    /// </summary>
    private const int OFFSET = 202;
    private const int freq = 100;
    private const int MAX_VALUES_TO_AVERRAGE = 10;

    private RingBuffer rawData;

    private List<double> ValuesRaw = new List<double>();
    private List<double> TimeValuesRaw = new List<double>();

    private List<double> BuffVal = new List<double>();
    private List<double> BuffTime = new List<double>();

    private List<double> MaxTime = new List<double>();
    private List<double> MaxValue = new List<double>();

    private List<double> rateList = new List<double>();

    /// <summary>
    /// Thresholds in the units of the sample times and values: MINLR limits each SearchMax scan,
    /// MINVAL is the least height above the left maximum, MINMIN the least time gap to it, MAXIDLE
    /// the gap after which peak history is dropped, and NORMLEVEL the height that peaks are scaled
    /// to.
    /// </summary>
    private float MINLR = 200;
    private float MINVAL = 0.05f;
    private float MINMIN = 190;
    private float MAXIDLE = 2000;
    private float NORMLEVEL = 80;

    private int SearchIndex = -1;
    /// <summary>
    /// At most this many peaks stay in the averages; MAXSAMPL caps the samples taken from the
    /// buffer per call.
    /// </summary>
    private int MAXMAXSIZE = 4;
    private int MAXSAMPL = 350;

    private List<float> ZERO_VALUE = new List<float>() { 0f };

    public NauraPulseSensor() : base(SensorType.Pulse)
    {
        rawData = new RingBuffer(MAXDATABUFF);
        rawData.setSampling();
    }

    protected override void SetNewProcessedAndRawValues(List<float> values)
    {
        foreach (var val in values)
        {
            rawData.append(val);
        }

        var ratePulse = ParsePulse();
        SetAdditionalValues(ratePulse);

        currentValue = ratePulse;
        var nauraSensorData = this.SensorData.GetSpecificData<NauraSensorData>();
        SensorsController.ManagedInstance.SensorValueUpdate(new SensorOutputData(currentValue, values, nauraSensorData.id, nauraSensorData.hardwarePort, IsInPacketMode()));
    }

    private float ParsePulse()
    {
        bool Proceed = false;

        int currentIndex = 0;

        ValuesRaw.Clear();
        TimeValuesRaw.Clear();
        rawData.GetDataToMax(MAXSAMPL, ref ValuesRaw, ref TimeValuesRaw, ref currentIndex);

        ValuesArray = new List<double>(ValuesRaw);
        TimeValuesArray = new List<double>(TimeValuesRaw);
        // Leftover samples go after the new ones, so an in-progress SearchIndex is shifted by
        // currentIndex to keep pointing at the same sample.
        ValuesArray.AddRange(BuffVal);
        TimeValuesArray.AddRange(BuffTime);

        if (SearchIndex >= 0)
            SearchIndex += currentIndex;

        Proceed = true;

        // currentProcessed captures the merged data before the loop trims it.
        currentProcessed = new List<double>(ValuesArray);

        while (Proceed)
        {
            Proceed = false;

            if (SearchIndex == -1)
            {
                // First pass starts OFFSET samples from the end: 500 samples give 298, and a list
                // shorter than OFFSET clamps to 0 below.
                SearchIndex = TimeValuesArray.Count - OFFSET;
            }

            if (SearchIndex < 0)
            {
                SearchIndex = 0;
            }

            // RightMax is the highest value scanning up from the candidate; the left scan runs on
            // loopIndex so SearchIndex is not moved by it.
            RightMaxIndex = SearchMax(TimeValuesArray, ValuesArray, ref SearchIndex, ref RightMinIndex, true);
            RightMax = ValuesArray[RightMaxIndex];
            loopIndex = SearchIndex;
            LeftMaxIndex = SearchMax(TimeValuesArray, ValuesArray, ref loopIndex, ref LeftMinIndex, false);

            if (LeftMaxIndex >= 0)
            {
                LeftMax = ValuesArray[LeftMaxIndex];
                Proceed = true;
            }

            if (Proceed)
            {
                // Accepted only if the candidate exceeds RightMax, is at least LeftMax and beats
                // it by more than MINVAL, and its time plus MINMIN is below the left maximum's
                // time. The non-short-circuit & evaluates all four terms.
                if ((ValuesArray[SearchIndex] > RightMax) &
                    (ValuesArray[SearchIndex] >= LeftMax) &
                    (ValuesArray[SearchIndex] - LeftMax > MINVAL) &
                    (TimeValuesArray[SearchIndex] + MINMIN < TimeValuesArray[LeftMaxIndex]))
                {
                    MaxValue.Add(ValuesArray[SearchIndex]);
                    MaxTime.Add(TimeValuesArray[SearchIndex]);
                    MaxArrUpdated = true;
                    RightMinTime = TimeValuesArray[RightMinIndex];
                    LeftMinTime = TimeValuesArray[LeftMinIndex];
                    // Samples after the accepted peak are dropped and the next candidate goes
                    // OFFSET from the new end; a peak at 450 leaves 451 samples and a new
                    // candidate at 249.
                    TimeValuesArray.RemoveRange(SearchIndex + 1, TimeValuesArray.Count - SearchIndex - 1);
                    ValuesArray.RemoveRange(SearchIndex + 1, ValuesArray.Count - SearchIndex - 1);

                    SearchIndex = TimeValuesArray.Count - OFFSET;

                    if (SearchIndex < 0)
                    {
                        SearchIndex = -1;
                    }

                    // When fewer than OFFSET samples lie before the candidate, what remains is
                    // kept in BuffVal and BuffTime for the next call and the loop ends.
                    if (SearchIndex - OFFSET <= 0)
                    {
                        Proceed = false;
                        BuffVal = new List<double>(ValuesArray); ValuesArray.Clear();
                        BuffTime = new List<double>(TimeValuesArray); TimeValuesArray.Clear();
                    }
                }
                else
                {
                    // A candidate more than MAXIDLE after the last peak clears the peak history
                    // and both averages, so the rate falls to 0.
                    if ((MaxTime.Count > 0) && (TimeValuesArray[SearchIndex] - MaxTime[MaxTime.Count - 1] > MAXIDLE))
                    {
                        MaxTime.Clear();
                        MaxValue.Clear();
                        Amax = 0;
                        APeakInt = 0;
                    }

                    // Rejected candidate: the search moves to the left maximum, and samples more
                    // than OFFSET past it are trimmed.
                    SearchIndex = LeftMaxIndex;

                    int seachindex = SearchIndex + 1 + OFFSET;
                    if (seachindex < TimeValuesArray.Count)
                    {
                        int count = TimeValuesArray.Count - seachindex;

                        TimeValuesArray.RemoveRange(seachindex, count);
                        ValuesArray.RemoveRange(seachindex, count);
                    }

                    if (SearchIndex - OFFSET <= 0)
                    {
                        Proceed = false;
                        BuffVal = new List<double>(ValuesArray); ValuesArray.Clear();
                        BuffTime = new List<double>(TimeValuesArray); TimeValuesArray.Clear();
                    }
                }
            }
            else
            {
                // No left maximum was found, so everything is carried into the next call.
                BuffVal = new List<double>(ValuesArray); ValuesArray.Clear();
                BuffTime = new List<double>(TimeValuesArray); TimeValuesArray.Clear();
            }
        }

        // Only one oldest peak is removed per call.
        if (MaxTime.Count > MAXMAXSIZE)
        {

            MaxTime.RemoveAt(0);
            MaxValue.RemoveAt(0);
        }

        if (MaxArrUpdated)
        {
            Amax = 0;

            for (im = 0; im < MaxTime.Count; im++)
            {
                Amax = Amax + MaxValue[im];
            }

            // Amax is the mean peak height; APeakInt, updated only with two or more peaks, is the
            // mean gap between consecutive peak times.
            Amax = Amax / MaxTime.Count;

            if (MaxTime.Count > 1)
            {
                APeakInt = 0;
                for (im = 1; im < MaxTime.Count; im++)
                {
                    APeakInt = APeakInt + (MaxTime[im] - MaxTime[im - 1]);
                }
                APeakInt = APeakInt / (MaxTime.Count - 1);
            }

            MaxArrUpdated = false;
        }

        if (Amax > 0)
        {
            // Scales the samples so the mean peak maps to NORMLEVEL, e.g. Amax 0.5 gives a factor
            // of 160; the scaled list is then passed to ReaplaceData.
            var index = NORMLEVEL / Amax;

            for (int i = 0; i < ValuesRaw.Count; i++)
            {
                ValuesRaw[i] = ValuesRaw[i] * index;
            }
        }

        rawData.ReaplaceData(ValuesRaw);

        // A rate needs a mean gap above 100 and peaks above 0.2: a gap of 750 gives 60000 / 750 =
        // 80. Otherwise 0 is recorded, and that zero still enters the smoothing list.
        if (APeakInt > 100 && Amax > 0.2f)
        {
            Data[1] = 60000.0f / APeakInt;
        }
        else
        {
            Data[1] = 0;
        }

        AddValueToRateList(Data[1]);
        return AvaregeRate();
    }

    protected void AddValueToRateList(double value)
    {
        // Removing before adding lets the list reach MAX_VALUES_TO_AVERRAGE + 1, that is 11
        // entries.
        if (rateList.Count > MAX_VALUES_TO_AVERRAGE)
        {
            rateList.RemoveAt(0);
        }
        rateList.Add(value);
    }

    /// <summary>
    /// Scans from startIndex for the largest value. Rightwards it starts at startIndex + 1 and
    /// stops when T[startIndex] - T[i] exceeds MINLR or the list ends; leftwards it starts at
    /// startIndex - 1 and stops when T[i] - T[startIndex] exceeds MINLR or index 0 is passed.
    /// minPos receives the index of the smallest value seen.
    /// </summary>
    private int SearchMax(List<double> T, List<double> V, ref int startIndex, ref int minPos, bool right)
    {
        int counter = 0;
        int i;
        int j;

        double max;
        double min;

        int result;

        bool Proceed = true;
        bool NoMax = true;

        if (!right)
        {
            i = startIndex - 1;
            minPos = 0;
            // A left scan from index 0 has nothing to examine.
            if (i < 0) return -1;
        }
        else
        {
            i = startIndex + 1;
        }

        max = V[i];
        min = V[i];

        result = i;
        int mm = i;

        while (Proceed)
        {
            if (V[i] > max)
            {
                max = V[i];
                result = i;

                NoMax = false;
            }

            if (V[i] < min)
            {
                min = V[i];
                mm = i;
            }
            if (!right)
            {
                if ((T[i] - T[startIndex]) > MINLR)
                {
                    Proceed = false;
                }

                i--;
                counter++;

                if ((i < 0) & Proceed)
                {
                    Proceed = false;
                    // Running past index 0 before the time limit is reached means there is no left
                    // maximum.
                    result = -1;
                }
            }
            else
            {
                if ((T[startIndex] - T[i]) > MINLR)
                {
                    Proceed = false;
                }

                i++;

                if (i >= T.Count)
                {
                    Proceed = false;
                }
            }
        }

        if ((result >= 0) && (right == false))
        {
            // After a successful left scan, startIndex moves to where scanning stopped.
            startIndex = i;
        }
        // If nothing rose above the first sample, the left result becomes the stop position, at
        // least 0, instead of the first sample.
        if (NoMax && (right == false) && (result >= 0))
        {
            result = i;

            if (result < 0)
                result = 0;
        }

        minPos = mm;

        return result;
    }

    private float AvaregeRate()
    {
        // rateList has at least one entry here because ParsePulse always adds to it first.
        return (float)rateList.Sum() / rateList.Count;
    }

}
