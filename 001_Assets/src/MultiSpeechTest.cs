/*
 * Speech test that asks several questions in turn: Quest first, then each comma-separated part of
 * Right, so "a,b" gives three questions. After each is spoken it starts ShowOneImage on
 * TestController. Voice answers are not checked here.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiSpeechTest : SpeechTest
{
    List<string> questions;

    protected override void OnViewConnected()
    {
        base.OnViewConnected();
        CreateQuestionsList();
        currentQuestion = 0;
    }

    void CreateQuestionsList()
    {
        questions = new List<string>(){ testData.Quest };
        questions.AddRange(testData.Right.Split(','));
    }

    public override void SayQuestWithDelay()
    {
        TestController.Instance.IRAPlaySpeechAfterDelay(questions[currentQuestion], (bool fullListening) =>
        {
            InteractPlayQuestAfterListeningQuest();
            showImagesCoroutine = TestController.Instance.StartCoroutine(ShowOneImage());
        });
    }

    protected override void CheckVoiceAnswer(string voiceAnswer)
    {
    }
}
