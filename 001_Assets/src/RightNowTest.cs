/*
 * The teacher NPC reads the question and then reads the answer options from testData.Idle,
 * shuffled, twice over. The player answers by clicking while an option is being read.
 * currentSpeechIndex holds that option's index in Idle, and a click while it is -1 does nothing.
 * Checking stops the reading, enters the result state, shows green or red subtitles and speaks the
 * verdict. The reading coroutine runs on TestController and is tracked so Finish and CheckAnswers
 * can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RightNowTest : BaseTest
{
    /// <summary>
    /// -1 means no option is currently being read.
    /// </summary>
    private int currentSpeechIndex = -1;
    private Coroutine speechAnswersCoroutine;

    const float DELAY_AFTER_QUESTION = 1f;                       // пауза между вопросом и перечислением вариантов ответа
    const float DELAY_BETWEEN_ANSWERS = 2f;                     // пауза между перечислением вариантов ответа
    const int REPETITIONS = 2;                                  // число перечислений варак=нтов ответа

    public override void SayQuestWithDelay()
    {
        // Options are read only if the question was heard in full.
        currentSpeechIndex = -1;
        TestController.Instance.IRAPlaySpeechAfterDelay(testData.Quest,
            (bool fullListening) =>
            {
                InteractPlayQuestAfterListeningQuest();
                if (fullListening)
                    speechAnswersCoroutine = TestController.Instance.StartCoroutine(PlaySpeechAnswers());
            }
        );
    }

    public override void SayQuest()
    {
        currentSpeechIndex = -1;
        QuestController.GetNPC("IRA_TEST_SPEAKER").Say(testData.Quest,
            (bool fullListening) =>
            {
                InteractPlayQuestAfterListeningQuest();
                if (fullListening)
                    speechAnswersCoroutine = TestController.Instance.StartCoroutine(PlaySpeechAnswers());
            }
        );
        // Only this path starts the 35-unit idle timer.
        TestController.Instance.OnIdle(35);
    }

    /// <summary>
    /// Перечисление вариантов ответа
    /// </summary>
    IEnumerator PlaySpeechAnswers()
    {
        // A copy is shuffled so Idle keeps its order for index lookups.
        var shuffledAnswers = new List<string>(testData.Idle);  // перемешанные варианты ответов
        shuffledAnswers.Shuffle();

        yield return new CustomWaitForSecondsRealtime(DELAY_AFTER_QUESTION);        // пауза между вопросом и учителем

        for (int i = 0; i < REPETITIONS; i++)
        {
            for (int j = 0; j < testData.Idle.Count; j++)
            {
                bool speechSaying = true;
                // Maps the shuffled text back to its Idle index. With Idle [A,B,C] shuffled to
                // [C,A,B], j = 0 gives index 2. Duplicate texts map to the first match.
                currentSpeechIndex = testData.Idle.FindIndex(speech => speech.Equals(shuffledAnswers[j]));        // индекс текущего ответа

                // учитель произносит j-ый вариант ответа
                TestView.Instance.ShowRedSubtitles(false, string.Empty);
                QuestController.GetNPC("IRA_TEST_SPEAKER").Say(shuffledAnswers[j],
                    (bool fullListening) =>
                    {
                        speechSaying = false;
                    }
                );

                // ожидание окончания текущей фразы
                yield return new CustomWaitForBoolean(() => speechSaying);

                // The index stays set during this pause, so a click here counts as the option just
                // read.
                yield return new CustomWaitForSecondsRealtime(DELAY_BETWEEN_ANSWERS);
            }
        }

        currentSpeechIndex = -1;    // обнуление индекса
        // Re-asking the question restarts option reading when it is fully heard, so the cycle
        // repeats until stopped.
        SayQuestWithDelay();        // задание преподавателем вопроса
    }

    private void StopSpeechAnswers()
    {
        if (speechAnswersCoroutine != null)
            TestController.Instance.StopCoroutine(speechAnswersCoroutine);
        speechAnswersCoroutine = null;
    }

    public override void OnClickButtonTestAction(string imageId)
    {
        base.OnClickButtonTestAction(imageId);

        // Clicks before the first option or between cycles are ignored.
        if (currentSpeechIndex == -1)
            return;

        TestController.Instance.CheckAnswers();
    }

    public override bool CheckAnswers()
    {
        StopSpeechAnswers();
        // Switching state blocks further interaction while the verdict plays.
        testState = new ResultTestState();

        if (testData.CheckRightNowAnswer(currentSpeechIndex))
        {
            TestView.Instance.ShowGreenSubtitles(true, LanguageControl.languagecontrol.GetbyIndex(testData.Idle[currentSpeechIndex]));
            SayRight((bool _) => Succeed(selected));
            return true;
        }
        TestView.Instance.ShowRedSubtitles(true, LanguageControl.languagecontrol.GetbyIndex(testData.Idle[currentSpeechIndex]));
        SayWrong();
        Fail(selected);
        return false;
    }

    protected override void SayRight(System.Action<bool> afterSay = null)
    {
        AudioManager.instance.Play("Right answer");
        // Plays a random right phrase. If it is heard fully, the chosen option is repeated, then
        // afterSay runs, then testData.Right is spoken when present. An interrupted phrase calls
        // only afterSay(false).
        TestController.Instance.IRAPlaySpeech(TagRepository.Instance.TagById(SHOT_RIGHT_SPEECH).tags.GetRandomElement(),
            (bool fullListening) =>
            {
                if (fullListening)
                    TestController.Instance.IRAPlaySpeech(testData.Idle[currentSpeechIndex],
                        (bool a) =>
                        {
                            afterSay(a);
                            if (a && !string.IsNullOrEmpty(testData.Right))
                                TestController.Instance.IRAPlaySpeech(testData.Right);
                        }
                );
                else
                    afterSay?.Invoke(false);
            }
        );
    }

    public override void Finish()
    {
        // Stops option reading so it does not continue after the test ends.
        StopSpeechAnswers();
    }
}
