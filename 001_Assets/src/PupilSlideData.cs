using Newtonsoft.Json;
using System;

/// <summary>
/// Задание для обучения.
/// описывает какого рода вопросы и ответы будут заданы ученику на слайде
/// </summary>
public class PupilSlideData : ICreateInstanceDelegate<PupilSlideData>
{
    /// <summary>
    /// показ текста вопроса
    /// </summary>
    public readonly bool textAnswer;
    /// <summary>
    /// показ картинки вопроса
    /// </summary>
    public readonly bool pictureAnswer;
    /// <summary>
    /// Проигрывание озвучки вопроса
    /// </summary>
    public readonly bool soundAnswer;

    [JsonIgnore]
    private Func<PupilSlideData, PupilSlideData> createInstance;

    /// <summary>
    /// CreateInstance Func implementation
    /// </summary>
    [JsonIgnore]
    public Func<PupilSlideData, PupilSlideData> CreateInstance =>
        createInstance ?? (createInstance = instance => new PupilSlideData(instance));

    public PupilSlideData(PupilSlideData data)
    {
        textAnswer = data.textAnswer;
        pictureAnswer = data.pictureAnswer;
        soundAnswer = data.soundAnswer;
    }

    /// <summary>
    /// The fields are readonly, so values can only be set through the constructors.
    /// </summary>
    [JsonConstructor]
    public PupilSlideData(bool textAnswer, bool pictureAnswer, bool soundAnswer)
    {
        this.textAnswer = textAnswer;
        this.pictureAnswer = pictureAnswer;
        this.soundAnswer = soundAnswer;
    }

    /// <summary>
    /// With true as 1 and false as 0, only the parity of the true flags matters. (true, true,
    /// false) and (false, false, false) both hash to 0.
    /// </summary>
    public override int GetHashCode()
    {
        return textAnswer.GetHashCode() ^
               pictureAnswer.GetHashCode() ^
               soundAnswer.GetHashCode();
    }

    /// <summary>
    /// null or any other type gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
        var data = obj as PupilSlideData;
        if (data == null)
            return false;

        return data.pictureAnswer == pictureAnswer &&
               data.soundAnswer == soundAnswer &&
               data.textAnswer == textAnswer;
    }
}
