/*
 * ComboTest whose first step is a fact card instead of a test; later steps run nested tests
 * exactly as in the base class.
 */
using System.Collections.Generic;

public class ExampleTest : ComboTest
{
    protected override void StartNextTest()
    {
        FactCard factCardTest;
        if (currentTest == 0)
        {
            factCardTest = FactsController.Instance.GetFactCardById(testsToPass[currentTest]) ?? FactsController.Instance.GetUnknownFact(testsToPass[currentTest]);
            if (factCardTest == null)
                throw new InvalidTestDataException(testData._id);

            // The test canvas and player UI stay hidden while the fact card is on screen and are
            // restored in its callback.
            TestView.Instance.HideMainCanvas(true);
            LessonPlayerController.Instance.HidePlayerUI(true);

            FactGUI.Instance.Show(factCardTest, (factListenData) =>
            {
                TestView.Instance.HideMainCanvas(false);
                LessonPlayerController.Instance.HidePlayerUI(false);

                if (!LessonPlayerController.Instance.QuestPracticeLessonViewShowed)
                    ContentController.Instance.HideCurrentAnyPicturesView(true);

                // Hearing the fact in full counts as a pass and goes to OnResultInsideTest, which
                // advances once the speaker NPC finishes. Otherwise the whole combo restarts.
                if (factListenData.fullListen)
                    OnResultInsideTest(new TestResult(true, 0, 0f, "", TestResult.Status.Passed, new List<string>()));
                else
                    Restart();
            });

        }
        else
        {
            TestData testDataToPass = TestsRepository.Instance.GetTestById(testsToPass[currentTest]) ?? TestsRepository.Instance.GetUnknownTest(testsToPass[currentTest]);
            TestController.Instance.StartTestInsideComboTest(testDataToPass, OnResultInsideTest);
        }
    }
}
