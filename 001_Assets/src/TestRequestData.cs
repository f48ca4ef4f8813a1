/*
 * Data for a test request: a test type and integer lists for right answers and placed images, with
 * a CreateInstance delegate that SerializablePicturesData<T> calls when it stores one as its
 * entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class TestRequestData : ICreateInstanceDelegate<TestRequestData>
{
    [JsonProperty] internal readonly string testType;
    [JsonProperty] internal readonly List<int> rightAnswers;
    [JsonProperty] internal readonly List<int> placedImages;

    [JsonIgnore] private Func<TestRequestData, TestRequestData> createInstance;

    /// <summary>
    /// Built on first access and cached, so every call returns the same delegate, which runs the
    /// copy constructor.
    /// </summary>
    [JsonIgnore]
    public Func<TestRequestData, TestRequestData> CreateInstance =>
        createInstance ?? (createInstance = (TestRequestData instance) => new TestRequestData(instance));

    public TestRequestData(TestRequestData data)
    {
        rightAnswers = new List<int>(data.rightAnswers);
        testType = data.testType;
        // placedImages is shared with the source rather than copied, unlike rightAnswers.
        placedImages = data.placedImages;
    }

    public TestRequestData(string testType, List<int> rightAnswers, List<int> placedImages)
    {
        this.rightAnswers = new List<int>(rightAnswers);
        this.testType = testType;
        this.placedImages = placedImages;
    }

    [JsonConstructor]
    public TestRequestData(JObject jData)
    {
        // A missing or null array becomes an empty list; a missing testType stays null.
        rightAnswers = jData.Value<JArray>(nameof(rightAnswers))?.ToObject<List<int>>() ?? new List<int>();
        testType = jData.Value<string>(nameof(testType));
        placedImages = jData.Value<JArray>(nameof(placedImages))?.ToObject<List<int>>() ?? new List<int>();
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // placedImages is left out of the hash, which still agrees with Equals; unchecked
            // wraps on overflow. Answers [1, 2] give (hash(testType) * 31 + 1) * 31 + 2.
            int hash = testType.GetHashCode();
            foreach (int answer in rightAnswers) hash = hash * 31 + answer;
            return hash;
        }
    }

    public override bool Equals(object obj)
    {
        if (!(obj is TestRequestData testRequestData)) return false;

        if (testType != testRequestData.testType) return false;

        if (rightAnswers.Count != testRequestData.rightAnswers.Count) return false;
        bool isRightAnswersEqual = rightAnswers.SequenceEqual(testRequestData.rightAnswers);

        // Equal only when type, right answers and placed images all match in order.
        return isRightAnswersEqual && placedImages.SequenceEqual(testRequestData.placedImages);
    }
}
