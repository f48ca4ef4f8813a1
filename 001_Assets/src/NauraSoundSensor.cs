using System.Collections.Generic;
using System;
using System.Linq;

public class NauraSoundSensor : NauraSensor
{
    #region Variables
    /// <summary>
    /// Running statistics of the last sound's volume and pitch indices; ResetMax must run before
    /// averageVolume, because volumes stays null until it does.
    /// </summary>
    public struct Equalizer
    {
        public double volumeIndex;
        public double soundIndex;
        private double _maxVolumeIndex;
        public double maxSoundIndex;
        public double maxFloatingVolume;
        public List<double> volumes;
        private List<double> floatingVolumes;
        private Dictionary<double,int> soundIndexes;
        /// <summary>
        /// Reading this flushes the pending floating buffer, so it has a side effect and can raise
        /// maxFloatingVolume.
        /// </summary>
        public double maxVolumeIndex
        {
            get
            {
                UseAndClearFloatingBuffer();
                return maxFloatingVolume;
            }
        }
        public double averageVolume
        {
            get
            {
                // An empty list yields -1 as a "no data" marker instead of dividing by zero.
                if (volumes.Count == 0)
                {
                    return -1;
                }

                double sum = 0;

                foreach (var c in volumes)
                {
                    sum += c;
                }

                return sum / volumes.Count;
            }
        }
        public void Set(double volumeIndx,double soundIndx)
        {
            volumeIndex = volumeIndx;
            soundIndex = soundIndx;
            // In simulation the stored volume comes from the emulator, but the raw volumeIndx
            // still drives _maxVolumeIndex below.
            if(SensorsController.TypedInstance.SensorSimulated)
            {
                volumeIndex = SensorEmulatorController.Instance.Value;
            }
            if (volumeIndx > _maxVolumeIndex)
            {
                _maxVolumeIndex = volumeIndx;
            }
            if(floatingVolumes == null)
            {
                floatingVolumes = new List<double>();
            }
            // Volumes are averaged in groups of five; e.g. 0,1,1,2,1 gives 1.0, which becomes the
            // new maximum if larger.
            if(floatingVolumes.Count >= 5)
            {
                UseAndClearFloatingBuffer();
            }
            
            floatingVolumes.Add(volumeIndex);

            if(soundIndexes == null)
            {
                soundIndexes = new Dictionary<double, int>();
            }
            if (soundIndexes.ContainsKey(soundIndx))
            {
                soundIndexes[soundIndx]++;
            }
            else
            {
                soundIndexes.Add(soundIndx, 1);
            }

            maxSoundIndex = -1;
            int siCount = 0;
            // Picks the most frequent non-negative sound index; -1 entries (no sound) are excluded
            // by the -0.1 threshold, and ties keep the first key found.
            foreach (var si in soundIndexes.Where(si => si.Value > siCount && si.Key > -0.1))
            {
                siCount = si.Value;
                maxSoundIndex = si.Key;
            }
        }
        private void UseAndClearFloatingBuffer()
        {
            if(floatingVolumes == null)
            {
                return;
            }

            var volumeSum = floatingVolumes.Sum();
            // Count is nonzero here whenever Set has added a value since the last clear; an empty
            // buffer gives NaN, and a NaN comparison leaves the maximum unchanged.
            volumeSum /= floatingVolumes.Count;
            if (maxFloatingVolume < volumeSum)
            {
                maxFloatingVolume = volumeSum;
            }
            floatingVolumes.Clear();
        }
        /// <summary>
        /// Sets the maxima to -1 so any real index, including 0, replaces them.
        /// </summary>
        public void ResetMax()
        {
            volumes = new List<double>();
            _maxVolumeIndex = -1;
            maxSoundIndex = -1;
            maxFloatingVolume = -1;
            soundIndexes?.Clear();
            floatingVolumes?.Clear();
        }
    }

    

    
    protected RingBuffer rawData;
    private List<double> HighFrequencyArray = new List<double>(); // Высокие частоты
    private List<double> MediumFrequencyArray = new List<double>(); // Средние частоты
    private List<double> LowFrequencyArray = new List<double>(); // Низкие частоты
    private List<bool> HighFrequencyFil = new List<bool>();
    private List<bool> MediumFrequencyFil = new List<bool>();
    private List<bool> LowFrequencyFil = new List<bool>();
    private List<double> LW = new List<double>(); // Начальные данные для низких частот
    private List<double> MW = new List<double>(); // Для средних
    private List<double> HW = new List<double>(); // Для высоких

    private double Rl, Rm, Rh; // Коэффициенты близости соотношения трех чатсотт к базовым
    private double ahf, amf, alf; // Отдельная сумма
    private double buff, ibuff; // Буфера вычислений
    private double Oh, Om, Ol; // Нормированные интегральные коэффициенты групп
    private double Summ; // Вспомогательная сумма
    private double StartGap, StartSound; // Начало провала и начало звука
    private double VolAcc, VolAver; 
    private double OhAcc, OmAcc, OlAcc; // Аккумуляторы на каждый звук
    private double OhAver, OmAver, OlAver; // Средние значения на каждый звук
    private double samples; // Суммарное количество выборок звука за длину
    private float SoundIndex = -1, VolIndex = -1; // Характеристики последнего звука
    private bool volFlag; // Felgs for Volume processing
    private bool LongGap; // Long Gap - провал больше минимальной длины
    private bool SoundDetected; // Характеристики последнего звука готовы


    private int ihf, imf, ilf, ihff, imff, ilff; // Счетчики для отсева пустых сигналов
    private int samplingSize;
    private int FilterRespSize;
    /// <summary>
    /// Window lengths in samples: each band value is the average of 3, 10 or 32 raw samples.
    /// </summary>
    private const int LFWIN = 32; // Нормы длин для накопителей
    private const int MFWIN = 10;
    private const int HFWIN = 3;

    private const int sampSize = 7000;

    private double LFCF = 1; // Коэффициенты для коррекции среднего 
    private double MFCF = 1;
    private double HFCF = 1;
    private const float Offset = 2048; // Смещение сигнала относительно 0
    private const float RBOUND = (float)0.25; // Допуск отклонения огибающих от единицы
    private const float QBOUND = (float)1.0; // Допуск отклонения огибающих от единицы
    private const double silence = 40; // Порог молчания
    private const double midSound = 350; // Порог громкого звука
    private const double loudSound = 700; // Порог очень громкого звука
    private double MAXDUR = 2000; // Макс время агрегации звука для вычисления параметров
    private double MINSOUND = 800; // Мин. длина звука для вычисления параметров + задержка от (функция Connect 65-68)
    private double MINGAP = 1200; // Мин. величина паузы для окончательного расчета параметров
    public Equalizer currentEqualizer;


    #endregion + data
    #region Constantants

    /// <summary>
    /// Must equal the Kernel array length (37), because the convolution indexes Kernel[j] for j
    /// below KERNEL.
    /// </summary>
    private int KERNEL = 37; // 5Hz Low Filter

    //Kaiser window fc = 5Hz, dec = 1 sample, Nfilt = 37
    private static double[] Kernel = new double[] { -0.01150629, -0.00917126, -0.00260854, 0.00119128, -0.00476985, -0.02035489, -0.03597359, -0.03889352, -0.02462274, -0.00392316, 0.00245985, -0.0199484
          , -0.06360557, -0.09750614, -0.08475524, -0.00920168, 0.10777444, 0.21440633, 0.257424, 0.21440633, 0.10777444, -0.00920168, -0.08475524, -0.09750614, -0.06360557, -0.0199484, 0.00245985
          , -0.00392316, -0.02462274,-0.03889352,-0.03597359,-0.02035489,-0.00476985,0.00119128,-0.00260854,-0.00917126,-0.01150629};
    #endregion + Kernel constants
    #region Filter Constants
    const int LOW_VALUE_FOR_FILTER = 100;
    #endregion + filter constants
    

    public NauraSoundSensor() : base(SensorType.Sound)
    {
        rawData = new RingBuffer(MAXDATABUFF);
        rawData.setSampling();
    }
    #region new UpdateValue methods

    /// <summary>
    /// Replaces dropout samples below 100 with a neighbouring valid value before buffering; an
    /// isolated low sample whose neighbours are also low is kept as is.
    /// </summary>
    protected override void SetNewProcessedAndRawValues(List<float> values)
    {
        // отфильтровывание нерабочих значений с датчика звука
        for (int i = 0; i < values.Count; i++)
        {
            float currentVal = values[i];
            if (values[i] < LOW_VALUE_FOR_FILTER)
            {
                if (i == 0)
                {
                    // The first sample can only borrow from the next one.
                    if (i + 1 < values.Count && values[i + 1] > LOW_VALUE_FOR_FILTER) // если не конец списка и следующее значение > 100 => берем его для текущего
                    {
                        currentVal = values[i + 1];
                    }
                }
                else
                {
                    float previousVal = values[i - 1];
                    bool isPreviousValueIsCorrect = previousVal > LOW_VALUE_FOR_FILTER;
                    // The last sample can only borrow from the previous one.
                    if (i == values.Count - 1)
                    {
                        if (isPreviousValueIsCorrect)
                        {
                            currentVal = previousVal;
                        }
                    }
                    else
                    {
                        // Inside the list both neighbours must be valid, and the next value is
                        // used.
                        if (isPreviousValueIsCorrect && values[i + 1] > LOW_VALUE_FOR_FILTER)
                        {
                            currentVal = values[i + 1];
                        }
                    }
                }
            }

            rawData.append(currentVal);
        }

        // Parsing must run before the base update so that the Data fields are fresh when the base
        // class reads them.
        ParseSound();
        base.SetNewProcessedAndRawValues(values);
    }


    protected override void SendValuesToController(List<float> values, string id, int hardwarePort, bool hasDifferentValues)
    {
        SensorsController.ManagedInstance.SensorValueUpdate(new SensorOutputData(currentValue, values, id, hardwarePort, IsInPacketMode()));
    }


    /// <summary>
    /// The assignment to val only affects the local copy; the absolute value keeps the difference
    /// non-negative.
    /// </summary>
    protected override double GetFluxionValue(double val)
    {
        // it is important to make Abs() in this method because of possible zero fluxion from UpdateSensor() method
        return Math.Abs(val = val - CurrentValue);
    }

    #endregion UpdateValue methods
    /// <summary>
    /// Splits the buffered sound into three averaging bands, low-pass filters each, computes band
    /// energies, and tracks sound and gap timing to derive the volume and pitch indices.
    /// </summary>
    protected void ParseSound()  // параметры обработки звука  // В список для построения графика + огибающие
    {
        // Но существует проблема случайного короткого разрыва звезук
        double val, Sv, Av;
        Av = 0; // Сумма для вычисления среднего в звуке
        Sv = 0; // Сумма для вычисления среднего в погрешности
        int MaxCount;
        int preFilling = 0;
        int ReadPointer = rawData.getReadPointer();
        // A negative read pointer falls back to the full sampSize window.
        if (ReadPointer < 0)
        {
            MaxCount = sampSize;
        }
        else
        {
            MaxCount = ReadPointer;
        }
        if (MaxCount > 0) // Есть данные
        {
            rawData.GetDataFrom(0, MaxCount, ref ValuesArray, ref TimeValuesArray, ref Filling, ref preFilling);// Рабочие списки
            // Processing is capped at sampSize samples even if more were gathered.
            if (preFilling > sampSize)
                samplingSize = sampSize;
            else
                samplingSize = ValuesArray.Count;
            // Data[0] first sums the sample time intervals and is later divided into the mean
            // interval.
            Data[0] = 0; // Начальное время для расчета времени звука
            ihf = 0;
            imf = 0;
            ilf = 0; // Количественные накопители значений
            ihff = 0;
            imff = 0;
            ilff = 0; // Счетчики для отсева пустых сигналов
            ahf = 0;
            amf = 0;
            alf = 0; // Накопители отдельно для интегрального расчета
            HighFrequencyArray.Clear();
            MediumFrequencyArray.Clear();
            LowFrequencyArray.Clear();
            HighFrequencyFil.Clear();
            MediumFrequencyFil.Clear();
            LowFrequencyFil.Clear(); // Обе составляющие полос звука
            currentProcessed = new List<double>(ValuesArray);  // все нули для получения нормального основания для огибающих
            
            for (int i = 0; i < samplingSize; i++)
            {
                Data[0] += TimeValuesArray[i];
                // Samples are centred on the 2048 offset, so silence reads near zero.
                ValuesArray[i] -= Offset; //если звука нет -> ноль
                // Samples marked as filling are counted in the window length but not averaged in.
                if (!Filling[i])
                {
                    ahf += ValuesArray[i];
                    amf += ValuesArray[i];
                    alf += ValuesArray[i]; // Отдельные накопители
                    ihf++;
                    imf++;
                    ilf++; // Количественные накопители
                }
                ihff++;
                imff++;
                ilff++; // Счетчики для отсева пустых сигналов
                if (ihff >= HFWIN)
                {
                    // A window is kept only if more than half of its samples are real; e.g. for
                    // HFWIN 3 that needs at least 2, otherwise 0 is stored and the window is
                    // flagged as filling.
                    if (ihf * 2 > ihff)
                    {
                        HighFrequencyArray.Add(ahf / ihf);
                        HighFrequencyFil.Add(false);
                    }
                    else
                    {
                        HighFrequencyArray.Add(0);
                        HighFrequencyFil.Add(true);
                    }
                    ihf = 0;
                    ihff = 0;
                    ahf = 0; // Обнуление
                }
                if (imff >= MFWIN)
                {
                    if (imf * 2 > imff)
                    {
                        MediumFrequencyArray.Add(amf / imf);
                        MediumFrequencyFil.Add(false);
                    }

                    else
                    {
                        MediumFrequencyArray.Add(0);
                        MediumFrequencyFil.Add(true);
                    }
                    imf = 0;
                    imff = 0;
                    amf = 0; // Обнуление
                }
                if (ilff >= LFWIN)
                {
                    if (ilf * 2 > ilff)
                    {
                        LowFrequencyArray.Add(alf / ilf);
                        LowFrequencyFil.Add(false);
                    }

                    else
                    {
                        LowFrequencyArray.Add(0);
                        LowFrequencyFil.Add(true);
                    }

                    ilf = 0;
                    ilff = 0;
                    alf = 0; // Обнуление

                }
            } // Усреднение звука для регуляризации
            // The trailing partial window is added only if it has real samples in the majority;
            // when it is empty, 0*2 > 0 is false, so nothing is added.
            if (ihf * 2 > ihff)
            {
                HighFrequencyArray.Add(ahf / ihf);
                HighFrequencyFil.Add(false);
            }
            if (imf * 2 > imff)
            {
                MediumFrequencyArray.Add(amf / imf);
                MediumFrequencyFil.Add(false);
            }

            if (ilf * 2 > ilff)
            {
                LowFrequencyArray.Add(alf / ilf);
                LowFrequencyFil.Add(false);
            }
            // Доп.обработка                                                     //Ready to Export -> 1
            Data[0] /= samplingSize; // Среднее время оцифровки
            HW.Clear(); // Массивы для фильтрации
            MW.Clear();
            LW.Clear(); // Массивы для фильтрации
            
            // Valid convolution gives Count-37+1 outputs; bands with fewer than 37 values produce
            // no output and zero energy.
            FilterRespSize = HighFrequencyArray.Count - KERNEL + 1;
            if (FilterRespSize > 0)
            {
                for (int i = 0; i < FilterRespSize; i++)
                {
                    buff = 0;
                    ibuff = 0;
                    for (int j = 0; j < KERNEL; j++)
                    {
                        if (!HighFrequencyFil[j + i])
                            buff += Kernel[j] * HighFrequencyArray[j + i];
                        // ibuff always reaches KERNEL, so the KERNEL/ibuff factor is 1; flagged
                        // values are simply skipped in the sum.
                        ibuff += 1;
                    }
                    HW.Add(buff * (KERNEL / ibuff) * HFCF);
                }
            }
            // Фильтрация для средних
            FilterRespSize = MediumFrequencyArray.Count - KERNEL + 1;
            if (FilterRespSize > 0)
            {
                for (int i = 0; i < FilterRespSize; i++)
                {
                    buff = 0;
                    ibuff = 0;
                    for (int j = 0; j < KERNEL; j++)
                    {
                        if (!MediumFrequencyFil[j + i])
                            buff += Kernel[j] * MediumFrequencyArray[j + i];
                        ibuff += 1;
                    };
                    MW.Add(buff * (KERNEL / ibuff) * MFCF);
                }
            };
            // Фильтрация для низких
            FilterRespSize = LowFrequencyArray.Count - KERNEL + 1;
            if (FilterRespSize > 0)
            {
                for (int i = 0; i < FilterRespSize; i++)
                {
                    buff = 0;
                    ibuff = 0;
                    for (int j = 0; j < KERNEL; j++)
                    {
                        if (!LowFrequencyFil[j + i])
                            buff += Kernel[j] * LowFrequencyArray[j + i];
                        ibuff += 1;
                    }
                    LW.Add(buff * (KERNEL / ibuff) * LFCF);
                }
            };
            // Получение энергетичесих показателей звука
            Data[1] = 0;
            Data[2] = 0;
            Data[3] = 0;
            // Band energy is the mean square of the filtered values.
            for (int i = 0; i < HW.Count; i++) Data[1] += HW[i] * HW[i];
            for (int i = 0; i < MW.Count; i++) Data[2] += MW[i] * MW[i];
            for (int i = 0; i < LW.Count; i++) Data[3] += LW[i] * LW[i];

            if (HW.Count > 0) Data[1] /= HW.Count;
            if (MW.Count > 0) Data[2] /= MW.Count;
            if (LW.Count > 0) Data[3] /= LW.Count;
            // Суммарные энергетические показатели
            Av = 0;
            Sv = 0;
            for (int i = 0; i < samplingSize; i++)
            {
                val = Math.Abs(ValuesArray[i]);
                Av += val;
                // Counts samples close to full-scale deviation (above 2043).
                if (val > (Offset - 5)) Sv += 1; // Подозрительные моменты бывают при запуске звука
            };
            Av /= samplingSize;
            Sv /= samplingSize;
            Data[4] = Av;
            Data[5] = Sv;
            // Нормированные интегральные показатели
            Summ = Data[1] + Data[2] + Data[3];
            // When all band energies are 0, Summ is 0 and these ratios become NaN.
            Oh = Data[1] / Summ;
            Om = Data[2] / Summ;
            Ol = Data[3] / Summ; // Интегральные нормированные
            // Агрегация звука для определения вида
            if (Av > silence)
            { //Gap характерен не только для звука, но и для других сигналов
                // Обработка звуков
                if ((!volFlag) || ((Data[0] - StartSound) > MAXDUR))
                {
                    // new filling
                    volFlag = true;
                    OhAcc = 0;
                    OmAcc = 0;
                    OlAcc = 0;
                    VolAcc = 0;
                    samples = 0;
                    StartSound = Data[0];
                }
                // Возможен набор данных или анализ данных
                // Возможно накопление звука средних к высоким уровням
                LongGap = true;
                // Набор статистики по каждому звуку
                OhAcc += Oh;
                OmAcc += Om;
                OlAcc += Ol;
                VolAcc += Av;
                samples++;
                // Доп. проверка на длинные последовательности звуков
                // + подтверждение звука 
                if ((Data[0] - StartSound > MINSOUND) && (samples > 0))
                {
                    SoundDetected = true;
                    OhAver = OhAcc / samples;
                    OmAver = OmAcc / samples;
                    OlAver = OlAcc / samples;
                    VolAver = VolAcc / samples;
                    // Расчет характеристик
                    Rl = (1 - OlAver) * (1 - OlAver) + OmAver * OmAver + OhAver * OhAver;
                    Rm = OlAver * OlAver + (1 - OmAver) * (1 - OmAver) + OhAver * OhAver;
                    Rh = OlAver * OlAver + OmAver * OmAver + (1 - OhAver) * (1 - OhAver);
                    // Нормализация
                    if (Rl < RBOUND) SoundIndex = 1; else if (Rm < RBOUND && Rl > QBOUND) SoundIndex = 3; else if (Rm < RBOUND) SoundIndex = 2;
                    else if (Rh < RBOUND) SoundIndex = 3; else if (Rl > QBOUND) SoundIndex = 2; else if (Rh > QBOUND) SoundIndex = 1; else SoundIndex = 0;
                    // Volume thresholds: above 700 gives 2, above 350 gives 1, otherwise 0.
                    if (VolAver > loudSound) VolIndex = 2; else if (VolAver > midSound) VolIndex = 1; else VolIndex = 0;
                }
            }
            else
            { // Предполагается, что звук во время провала есть
                if (volFlag)
                {
                    // The first quiet pass only marks the gap start; the reset happens only once
                    // the gap exceeds MINGAP.
                    if (LongGap)
                    {
                        StartGap = Data[0];
                        LongGap = false; // Фиксируем начало провала
                    }
                    else
                        if ((Data[0] - StartGap) > MINGAP)
                    { // Очень длинный провал
                        LongGap = true; // Очередной провал
                        volFlag = false; // Можно проводить дополнительный расчет 
                        SoundDetected = false;
                        // Характеристики последнего звука готовы для приема
                        SoundIndex = -1;
                        VolIndex = -1;
                    };
                }
            }
            Data[6] = Oh;
            Data[7] = Om;
            Data[8] = Ol;
            Data[9] = VolIndex;
            Data[10] = SoundIndex;

            // The equalizer receives -1 values during silence as well as real indices.
            currentEqualizer.Set(VolIndex,SoundIndex);
            rawData.SynchroProcessed();
        }
    }
}
