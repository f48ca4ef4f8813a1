/*
 * Keeps a fixed-size circular history of samples on a 1 ms time grid, with the newest sample at
 * pointer and older ones at increasing logical offsets that wrap around. append writes each value
 * one slot before the last and fills timing gaps by repeating the previous value with flagged,
 * reconstructed times. It also advances three consumer offsets (reading, sliding, processed) so
 * they keep tracking the same samples as these age. The GetData methods copy ranges newest first
 * and then move those offsets; an offset reaching the end of the buffer resets it logically.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
 
public class RingBuffer
{
    /// <summary>
    /// Parallel lists indexed by physical slot: the sample value, its reconstructed time in ms, and
    /// whether append synthesized it to fill a gap.
    /// </summary>
    private List<double> values;
    private List<double> times;
    private List<bool>   fillingFlag;

    private double sampling;
    /// <summary>
    /// Gaps of this many ms or more are not filled; the sample is appended as if no time had
    /// passed.
    /// </summary>
    private double MAXMAXGAP = 300;
    /// <summary>
    /// Both stay 0 until setSampling runs, so before then any positive delay triggers gap filling.
    /// </summary>
    private double maxLag;
    private double minLag;
    private double lastTime;
    private double startReadingTime;

    private Stopwatch timer = new Stopwatch();	//	Initialize a new instance of the Stopwatch class.

    /// <summary>
    /// Physical index of the newest sample; logical offset k maps to MovePoint(pointer + k).
    /// </summary>
    private int  pointer;
    /// <summary>
    /// Logical offsets counted from the newest sample, -1 when unset; the int* fields hold the
    /// matching physical indices.
    /// </summary>
    private int slidingPointer;
    private int intSliding;
    private int readPointer;
    private int intReading;
    private int readProcessed;
    private int intReadProcessed;

    /// <summary>
    /// dataSize counts stored samples and never exceeds bufferSize.
    /// </summary>
    private int bufferSize;
    private int dataSize;
    private int threshData;

    public RingBuffer(int sizeR)
    {
        bufferSize = sizeR;

        values      = new List<double>();
        times       = new List<double>();
        fillingFlag = new List<bool>();

        for(int i=0; i < bufferSize; i++)
        {
            values.Add(0);
            times.Add(0);
            fillingFlag.Add(false);
        }

        slidingPointer = -1;
        readPointer = -1;

        pointer = 0;
        intSliding = -1;
        intReading = -1;

        dataSize = 0;

        sampling = 1.0; // default value - reading with 1000 hertz frequency
        lastTime = 0; // default value - start milliseconds

        startReadingTime = -1;

        readProcessed = -1;
        intReadProcessed = -1;
    }

    /// <summary>
    /// Empties the buffer logically without clearing the lists: the size and offsets return to
    /// empty, and lastTime restarts from the stopwatch so the next reconstructed time follows the
    /// current clock.
    /// </summary>
    public void ResetBuffer()
    {
        slidingPointer = -1;
        readPointer = -1;

        pointer = 0;
        intSliding = -1;
        intReading = -1;

        dataSize = 0;

        lastTime = timer.ElapsedMilliseconds;
        startReadingTime = TimeSinceEpoch();

        readProcessed = -1;
        intReadProcessed = -1;
    }


    public int getReadPointer()
    {
        return readPointer;
    }

    /// <summary>
    /// Sets the 1 ms grid and the lag limits: a gap is filled only when the delay exceeds 2 ms, and
    /// filling stops once the newest time is within 0.5 ms of now.
    /// </summary>
    public void setSampling()
    {
        sampling = 1.0; // 1 ms
        maxLag = 2 * sampling;
        minLag = 0.5 * sampling;
    }

    public void append( double V )
    {
        // Start has no effect on a running stopwatch, so now is measured from the first append.
        timer.Start();
        double now = timer.ElapsedMilliseconds;

        // Now minus expected time of the next sample; with lastTime 100, sampling 1 and now 105 the
        // delay is 4.
        double delay = now - (lastTime + sampling);

        // With maxLag 2, minLag 0.5, lastTime 100 and now 105, the loop inserts copies at 101
        // through 105 and stops once 105 is within 0.5 of now; the real sample then gets time 106.
        if (delay > maxLag)
        {
            if (delay < MAXMAXGAP)
            {
                int pos = pointer;
                do
                {
                    pointer--; pointer = MovePoint(pointer);

                    // pos is the previous newest slot, whose value is repeated into the new slot.
                    pos = MovePoint(pointer + 1);

                    lastTime = lastTime + sampling;

                    times[pointer]  = lastTime;             // reconstructed time on the basis of last time and sampling
                    values[pointer] = values[pos];       // last value  
                    fillingFlag[pointer] = true;

                    // Each inserted sample ages every consumer offset by one, so they keep
                    // pointing at the same data.
                    ++slidingPointer;
                    ++readProcessed;
                    ++readPointer;
                    MoveSliding(slidingPointer);
                    MoveReading(readPointer); 
                    MoveReadProcessed(readProcessed);
                    if( dataSize<bufferSize ) dataSize++;       // total data size in buffer

                } while (now - times[pointer] > minLag); // time to time = sampling
            }
        }

        // The newest sample goes one slot before the previous one, wrapping below index 0.
        pointer--; pointer = MovePoint(pointer);

        // If any offset already sits at bufferSize - 1, the buffer is reset instead and this value
        // is not stored.
        if (slidingPointer < (bufferSize - 1)  && readProcessed < (bufferSize - 1) && readPointer < (bufferSize - 1)) // in case of overflow clear and start again
        {
            ++slidingPointer;
            ++readProcessed;
            ++readPointer;
            MoveSliding(slidingPointer);
            MoveReading(readPointer);
            MoveReadProcessed(readProcessed);
            
            values[pointer] = V; // current value

            lastTime = lastTime + sampling;
            times[pointer] = lastTime;             // reconstructed time on the basis of last time and sampling
            fillingFlag[pointer] = false;
        }
        else
        {
            ResetBuffer();
        }

        if( dataSize<bufferSize ) dataSize++;       // total data size in buffer
    }

    /// <summary>
    /// Overwrites values in place, starting at the reading offset and moving toward older samples
    /// with wraparound; times and flags are kept, and the sliding offset is then set to the reading
    /// offset.
    /// </summary>
    public void ReaplaceData( List<double> Varr )
    {
        int cnt = Varr.Count;
        int pos;

        pos = MovePoint(pointer + readPointer);

        for(int i=0; i<cnt; i++)
        {
            values[pos] = Varr[i];

            pos++;  pos = MovePoint(pos);
        }

        MoveSliding(readPointer); 
    }

    /// <summary>
    /// The processed offset follows only once it exceeds bufferSize - 7000; for buffers under 6999
    /// samples that threshold is below -1, so the move always happens.
    /// </summary>
    public void SynchroProcessed()
    {
        MoveSliding(readPointer); 

        if (readProcessed > (bufferSize-7000))
        {
            MoveReadProcessed(readPointer); 
        } 
    }

    /// <summary>
    /// Copies the samples appended since the last read, at most maxSize, newest first, then sets
    /// the reading offset to 0. Example: after a read, three appends leave readPointer at 3, so
    /// maxSize 10 returns three samples.
    /// </summary>
    public void GetDataToMax(int maxSize, ref List<double> V, ref List<double> T, ref int retSize )
    {
        V.Clear();
        T.Clear();

        int sz = readPointer;
        if (sz > maxSize) sz = maxSize;

        // An empty buffer yields one zero placeholder in each list, while retSize is 0.
        if( dataSize < 1 ) 
        {
            retSize = 0;
            V.Add( 0 );
            T.Add(0);
            return; 
        } 
 
        //  before readPointer
        int j = pointer;

        for(int i = 0; i < sz; i++)        //  [0 ... dataSize]
        {
            V.Add(values[j]);
            T.Add(times[j]);
            ++j; j = MovePoint(j);
        }
        retSize = sz;

        MoveReading(0);
    }


    /// <summary>
    /// Returns count samples from logical offset i (0 is the newest), newest first, clamped to the
    /// stored size, then moves the reading offset to i. Example: dataSize 10, i 7 and count 5 give
    /// 3 samples.
    /// </summary>
    public void GetDataFrom(int i, int count, ref List<double> V, ref List<double> T, ref int retSize)
    {
        V.Clear();
        T.Clear();

        if (i + count > dataSize)
        {
            count = dataSize - i;
        }
        if (count < 1)
        {
            retSize = 0;
            return;
        }

        retSize = count;

        if (dataSize < 1) 
        {
            retSize = 0;
            V.Add( 0 );
            T.Add(0);
            return; 
        }

        int j = MovePoint(pointer + i);
        for(int k = 0; k < count; k++)        //  [0 ... dataSize]
        {
            V.Add(values[j]);
            T.Add(times[j]);
            ++j; j = MovePoint(j);
        }
        retSize = count;

        MoveReading(i);
    }

    /// <summary>
    /// Returns samples starting i past the sliding offset, limited by the stored size and by the
    /// distance from the sliding to the processed offset, then sets the processed offset to the
    /// sliding one.
    /// </summary>
    public void GetProcessedData(int i, int count, ref List<double> V, ref List<double> T, ref int retSize)
    {
        V.Clear();
        T.Clear();

        if (slidingPointer == -1)
        {
            retSize = 0;
            return;
        }

        // A processed offset that was never set is taken as the full stored size.
        if (readProcessed < 0) MoveReadProcessed(dataSize);

        if (slidingPointer + i + count > dataSize)
        {
            count = dataSize - i - slidingPointer;
        }

        if(readProcessed - slidingPointer < count)
        {
            count = readProcessed - slidingPointer;
        }
        if(count < 1 )
        {
            retSize = 0;
            return;
        }

        retSize = count;

        if (dataSize < 1) 
        {
            retSize = 0;
            V.Add( 0 );
            T.Add(0);
            return; 
        }

        int j = slidingPointer + i;
        j = MovePoint(pointer + j);

        for (int k = 0; k < count; k++)        //  [0 ... dataSize]
        {
            V.Add(values[j]);
            T.Add(times[j]);
            ++j; j = MovePoint(j);
        }
        retSize = count;

        MoveReadProcessed(slidingPointer);
    }

    /// <summary>
    /// Same as the offset-based overload above, also returning each sample's gap-fill flag.
    /// </summary>
    public void GetDataFrom(int i, int count, ref List<double> V, ref List<double> T, ref List<bool> Fil, ref int retSize)
    {
        V.Clear();
        T.Clear();
        Fil.Clear();

        if (i + count > dataSize)
        {
            count = dataSize - i;
        }
        if (count < 1)
        {
            retSize = 0;
            return;
        }

        retSize = count;

        if (dataSize < 1) 
        {
            retSize = 0;
            V.Add( 0 );
            T.Add(0);
            Fil.Add( false );
            return; 
        }

        int j = MovePoint(pointer + i);
        for(int k = 0; k < count; k++)        //  [0 ... dataSize]
        {
            V.Add(values[j]);
            T.Add(times[j]);
            Fil.Add(fillingFlag[j]);
            ++j; j = MovePoint(j);
        }
        retSize = count;

        MoveReading(i);
    }

    /// <summary>
    /// Picks up to count samples from startTime toward newer ones, each at least step ms after the
    /// one chosen before and none past the sliding position's time; each pick is inserted at the
    /// front, so the result is newest first.
    /// </summary>
    public void GetDataFrom(double startTime, int count, double step, ref List<double> V, ref List<double> T)
    {
        V.Clear();
        T.Clear();

        if (dataSize < 2) return;

        // This local lastTime is the newest sample's time and hides the field; forwTime below is
        // the oldest sample's time.
        double lastTime = times[pointer];
        double bestTime = times[intSliding];


        double forwTime;
        bool flagFirstCircle = true;


        int k = pointer + dataSize - 1;
        k = MovePoint(k);
        forwTime = times[k];
        if (startTime < forwTime) startTime = forwTime;
        if (startTime > lastTime) startTime = lastTime;

        // Linear estimate of the slot for startTime. Example: dataSize 101, newest 200, oldest 100
        // and startTime 150 give offset 50 from pointer.
        int i = (int)(((dataSize - 1.0) / (forwTime - lastTime)) * (startTime - lastTime) + 0.5 + pointer);
        if (i < 0) i = 0;
        // A wrapped index is flagged so the backward walk can cross index 0 once.
        if (i >= bufferSize) 
        { 
            i -= bufferSize;
            flagFirstCircle = false;
        }

        // Nothing is returned when the start sample is newer than the sliding position.
        if (times[i] > bestTime) return;

        double curstep = step;

        int cnt = 0;
        bool flagCircle = true;
        double prevTime = times[i];

        // Lowered slightly so the first sample passes the time test.
        prevTime -= 0.01f;

        while (cnt < count & flagCircle)
        {
            if (prevTime < times[i])
            {
                V.Insert(0, values[i]);
                T.Insert(0, times[i]);

                prevTime = times[i] + curstep;
                cnt++;
                if (cnt >= count) flagCircle = false;
                if (prevTime > bestTime) flagCircle = false;
            }

            // Lowering the index moves toward newer samples: a wrapped walk jumps back to the list
            // end once, and an unwrapped walk stops when it passes pointer, the newest sample.
            if (flagCircle)
            {
                i--;
                if (i < 0 && !flagFirstCircle)
                {
                    i = bufferSize + i;
                    flagFirstCircle = true;
                }
                else if (i < pointer & flagFirstCircle) flagCircle = false;
            } 
        }
    }

    /// <summary>
    /// Wraps only once, so the input must lie in [-bufferSize, 2 * bufferSize).
    /// </summary>
    private int MovePoint( int point )
    {
        if (point >= bufferSize) point -= bufferSize; 
        if (point < 0) point += bufferSize; 

        return point;
    }

    /// <summary>
    /// Each Move* setter stores a logical offset and its physical index; an offset at or beyond
    /// bufferSize resets the whole buffer instead.
    /// </summary>
    private void MoveSliding(int newPos)          //  Safe access 
    {
        slidingPointer = newPos;

        if (slidingPointer >= bufferSize)
        {
            ResetBuffer();
            return;
        }

        intSliding = MovePoint(pointer + slidingPointer);
    }

    private void MoveReadProcessed(int newPos)          //  Safe access  
    {
        readProcessed = newPos;

        if (readProcessed >= bufferSize)
        {
            ResetBuffer();
            return;
        }

        intReadProcessed = MovePoint(pointer + readProcessed);
    }

    private void MoveReading(int newPos)           //  Safe access         
    {
        readPointer = newPos;

        if (readPointer >= bufferSize)
        {
            ResetBuffer();
            return;
        }

        intReading = MovePoint(pointer + readPointer);
    }

    private double TimeSinceEpoch()
    {
        System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        return (System.DateTime.UtcNow - epochStart).TotalMilliseconds;
    }
}
