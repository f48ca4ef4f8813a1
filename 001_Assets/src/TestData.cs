/*
 * Describes one test question loaded from JSON: its prompt, labels, image list and the indices of
 * the correct images, plus methods that check player answers. The type string is parsed into
 * TestTypes on construction and again lazily, falling back to ForPicturesOneRight when parsing
 * fails. Equality and hashing depend only on _id, so copies compare equal. Speech phrases and the
 * parsed require list are cached on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class TestData : ContainsPartOfWordData
{
    [SerializeField] private string quest;
    [SerializeField] private string right;
    [SerializeField] private List<string> wrong;
    [SerializeField] private List<string> idle;
    [SerializeField] private List<string> images;
    [SerializeField] private List<int> correctImages;
    [SerializeField] private List<int> placedImages;
    [SerializeField] private int order;
    [SerializeField] private List<string> tags;
    [SerializeField] private string require;
    [SerializeField] private string sound;

    public List<string> Images => images;

    public List<int> CorrectImages => correctImages;

    public string Quest => quest;

    public string Right => right;

    public List<string> Idle => idle;

    public List<string> Wrong => wrong;
    
    public List<int> PlacedImages => placedImages;

    public int Order => order;

    public List<string> Tags => tags;

    public string Require => require;

    public string Sound => sound;
    
    /// <summary>
    /// Cached parse of type; the default NotValidType tells the TestType getter to parse again.
    /// </summary>
    private TestTypes testType;

    /// <summary>
    /// Enum.TryParse also accepts numeric strings, so a type of "4" maps to SixPicturesOneRight;
    /// keep the member order stable.
    /// </summary>
    public enum TestTypes
    {
        NotValidType, //0
        TrueOrFalse, //1
        FalseOrTrue, //2

        ForPicturesOneRight, //3
        SixPicturesOneRight, //4
        ForPicturesAnyRight, //5
        RemoveWrongFour, //6
        RemoveWrongSix, //7
        SixPicturesAnyRight, //8
        Sequence, //9
        TwoPicturesOneRight, //10

        RightNowTest, //11
        SoundTest, //12

        SpeechTest, //13
        MultiSpeechTest, //14
        SequenceSpeechTest, //15
        ComboTest, //16
        ExampleTest, //17
        VerticalSequence, //18
        MisplacedTest, // 19
        MisplacedSpeechTest, // 20
    }

    /// <summary>
    /// The full energy reward for a test, and the smaller reward once the save shows it completed
    /// at least once.
    /// </summary>
    public const int ENERGY_MAX_FROM_TEST = 15;
    public const int ENERGY_COMPLETED_TEST_TWICE = 10;

    public bool HideSequencePlaceHolderText()
    {
        // True when the id ends with "_emptyBoxes", e.g. "seq1_emptyBoxes".
        return _id.EndsWith(EMPTY_BOXES);
    }

    private List<string> phrasesBySpeechId;

    [JsonIgnore]
    public override List<string> PhrasesBySpeechId
    {
        get
        {
            // Rebuilt only when null or empty, so the quest and label translations are looked up
            // once and then reused.
            if (phrasesBySpeechId == null || phrasesBySpeechId.Count == 0)
            {
                phrasesBySpeechId = new List<string>
                {
                    LanguageControl.languagecontrol.GetbyIndex(quest),
                    LanguageControl.languagecontrol.GetbyIndex(label)
                };
            }

            return phrasesBySpeechId;
        }
    }

    public TestData(TestData testData)
    {
        // A null source leaves every field at its default, so TestType later parses a null type
        // string, which fails and yields ForPicturesOneRight.
        if (testData == null) return;

        _id = testData._id;
        dlc = testData.dlc;
        type = testData.type;
        version = testData.version;
        label = testData.label;
        quest = testData.quest;
        right = testData.right;
        sound = testData.sound;

        // Lists are copied so edits to the copy leave the source intact; the source lists must be
        // non-null, or the List constructor throws.
        wrong = new List<string>(testData.wrong);
        idle = new List<string>(testData.idle);
        images = new List<string>(testData.images);
        correctImages = new List<int>(testData.correctImages);
        placedImages = new List<int>(testData.placedImages);

        order = testData.order;
        tags = new List<string>(testData.tags);

        require = testData.require;
        SetTestType();
    }


    /// <summary>
    /// Used by Newtonsoft.Json: testRequestMarker fills dlc, fields with no parameter get empty
    /// defaults, and idle is seeded with quest when quest is non-empty.
    /// </summary>
    [JsonConstructor]
    public TestData(string _id, string type, string label, string quest, List<string> images, 
        List<int> correctImages, string testRequestMarker, List<int> placedImages, string sound = "")
    {
        this._id = _id;
        this.type = type;
        this.label = label;
        this.quest = quest;
        this.images = new List<string>(images);
        this.correctImages = new List<int>(correctImages);
        this.placedImages = new List<int>(placedImages);
        this.dlc = testRequestMarker;
        this.right = "";
        this.sound = sound;
        wrong = new List<string>();
        idle = !string.IsNullOrEmpty(quest) 
            ? new List<string> {quest}
            : new List<string>();
        tags = new List<string>();
        require = "";
        SetTestType();
    }

    private const string EMPTY_BOXES = "_emptyBoxes";

    public override bool Equals(object obj)
    {
        if (!(obj is TestData objTest)) return false;
        // Expects a non-null _id; two tests with the same id are equal whatever their other fields
        // hold.
        return _id.Equals(objTest._id);
    }

    public override int GetHashCode() => _id.GetHashCode();

    public string LabelAfterFilter() => StringExtension.FilterHashTagFromDictionary(label);

    public string QuestAfterFilter() => StringExtension.FilterHashTagFromDictionary(quest);

    public bool IsCorrect(int num) => CorrectImages.Contains(num);

    public int CorrectCount() => CorrectImages.Count;

    public bool CheckAnswers(List<string> answers)
    {
        // True only when the answer count matches and every answer, compared without its
        // extension, finds an image at a correct index; e.g. Images ["a","b","c"], CorrectImages
        // [0,2] and answers "a.png","c" give indices 0 and 2, so the result is true. An unmatched
        // answer gives index -1, which fails unless CorrectImages holds -1.
        return answers.Count == CorrectCount() && answers.All(id => IsCorrect(Images.FindIndex(image => PictureRepository.RemoveExtension(image) == PictureRepository.RemoveExtension(id))));
    }

    public bool CheckRightNowAnswer(int answer)
    {
        // Compares against the first correct index only, so CorrectImages must be non-empty.
        return CorrectImages[0] == answer;
    }

    public (bool allAnswers, bool correctAnswers) CheckSequenceTestAnswers(List<string> answers)
    {
        if (answers.Count == 0)
            return (false, false);

        // Pairs each image with a used flag so that duplicate image names match distinct slots in
        // order.
        var images = Images.Select(_ => (_, false)).ToList();

        for (var i = 0; i < answers.Count; ++i)
        {
            // Empty slots are skipped here and make the final result (false, false).
            if (string.IsNullOrEmpty(answers[i])) continue;

            // Finds the first unused image with the same name, or -1 if there is none.
            var index = images.FindIndex(image => !image.Item2
                                                          && PictureRepository.RemoveExtension(image.Item1) ==
                                                          PictureRepository.RemoveExtension(answers[i]));

            // The answer at position i must be image correctImages[i]; on a mismatch the active
            // test clears that slot and the result is (true, false). A -1 index fails here before
            // images[index] is touched.
            if (!IsCorrect(index) || correctImages[i] != index)
            {
                TestController.Instance.ActiveTest.NullifyInvalidSelectedImage(i);
                return (true, false);
            }

            images[index] = (images[index].Item1, true);
        }

        // Reached with no mismatch: the result is (true, true) only when every slot is filled.
        return answers.Contains(string.Empty) == false ? (true, true) : (false, false);
    }

    public bool CheckTrueOrFalse(string answer)
    {
        // TrueOrFalse expects "1", while CheckFalseOrTrue below expects "0".
        return answer == "1";
    }

    public bool CheckFalseOrTrue(string answer)
    {
        return answer == "0";
    }

    private string[] comboExampleRequireData;

    public string[] ComboExampleRequireData()
    {
        // Parsed once and then cached: whitespace is stripped and the rest split on commas, so
        // "a,b,c" gives three entries and an empty string still gives one empty entry.
        return comboExampleRequireData ??=
            StringExtension.RemoveAllWhiteSpaces(Require).Split(',');
    }

    [JsonIgnore]
    public bool IsSequenceTest => type == TestTypes.Sequence.ToString() ||
                                  type == TestTypes.SequenceSpeechTest.ToString() ||
                                  type == TestTypes.VerticalSequence.ToString() ||
                                  type == TestTypes.MisplacedTest.ToString() ||
                                  type == TestTypes.MisplacedSpeechTest.ToString();

    [JsonIgnore]
    public TestTypes TestType
    {
        get
        {
            // A type that parses to NotValidType is parsed again on every access.
            if (testType == TestTypes.NotValidType) 
                SetTestType();
            return testType;
        }
    }

    private void SetTestType()
    {
        if (Enum.TryParse(type, out TestTypes typeTestData))
        {
            testType = typeTestData;
        }
        else
        {
            // Unknown or null type strings fall back to ForPicturesOneRight.
            testType = TestTypes.ForPicturesOneRight;
        }
    }
}
