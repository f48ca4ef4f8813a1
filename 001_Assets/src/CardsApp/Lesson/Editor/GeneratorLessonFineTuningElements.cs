/*
 * A lesson generator driven by per-element settings. After the base required elements, each
 * SettingsElement first spreads its required custom pictures and test types over the shared
 * queues. It then queues Count actions, each building a fact or a test, either from the library or
 * custom, as that element specifies.
 */
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    public class GeneratorLessonFineTuningElements : GeneratorLesson
    {
        private SettingsElement[] settingsElement;

        protected override void FillQueueGenerationElements()
        {
            base.FillQueueGenerationElements();
            // This is copied to an array after the base queue has been built.
            settingsElement = data.RequiredElements.ToArray();
            CreateRequiredElements();
        }

        protected void CreateRequiredElements()
        {
            foreach (SettingsElement element in settingsElement)
            {
                AddRequiredPictures(element);
                AddRequiredTypesTest(element);
                for (int i = 0; i < element.Count; i++)
                {
                    // Each queued closure captures its own settings element.
                    SettingsElement setting = element;
                    this.generateElementsQueue.Enqueue(() => CreateElement(setting));
                }
            }
        }

        /// <summary>
        /// IsFact chooses between a fact and a test. IsCustom then chooses either a generated
        /// element using these settings or a random library element.
        /// </summary>
        protected void CreateElement(SettingsElement element)
        {
            if(element.IsFact)
            {
                CreateFact(element);
            }
            else
            {
                CreateTest(element);
            }
        }

        protected void CreateFact(SettingsElement element)
        {
            if(element.IsCustom)
            {
                AddCustomFact(element);
            }
            else
            {
                AddDefaultFact();
            }
        }

        protected void CreateTest(SettingsElement element)
        {
            if (element.IsCustom)
            {
                AddCustomTest(element);
            }
            else
            {
                AddDefaultTest();
            }
        }

        /// <summary>
        /// Spreads the element's Count over its required pictures: each picture is queued Count /
        /// size times, and the remainder is filled with random picks from the same list. For
        /// example, Count 7 with three pictures gives 2 of each plus 1 random extra, 7 in all.
        /// Facts go to the fact queue and tests to the test queue.
        /// </summary>
        protected void AddRequiredPictures(SettingsElement element)
        {
            if(element.CustomPicturesRequired.Count == 0)
            {
                return;
            }

            int size = element.CustomPicturesRequired.Count;
            int countPerOne = Mathf.FloorToInt(element.Count / size);
            int leftover = element.Count % size;

            foreach (string key in element.CustomPicturesRequired)
            {
                for (int i = 0; i < countPerOne; i++)
                {
                    if (element.IsFact)
                    {
                        factRequiredPictures.Enqueue(key);
                    }
                    else
                    {
                        testRequiredPictures.Enqueue(key);
                    }
                }
            }

            for (int i = 0; i < leftover; i++)
            {
                // The int upper bound of Random.Range is exclusive, so any index of the list can
                // be drawn.
                string randomPicture = element.CustomPicturesRequired[Random.Range(0, size)];
                if (element.IsFact)
                {
                    factRequiredPictures.Enqueue(randomPicture);
                }
                else
                {
                    testRequiredPictures.Enqueue(randomPicture);
                }
            }
        }

        /// <summary>
        /// Uses the same split for required test types: for example, Count 5 over two types queues
        /// 2 of each plus 1 random.
        /// </summary>
        protected void AddRequiredTypesTest(SettingsElement element)
        {
            if (element.TestTypesRequired.Count == 0)
            {
                return;
            }

            int size = element.TestTypesRequired.Count;
            int countPerOne = Mathf.FloorToInt(element.Count / size);
            int leftover = element.Count % size;

            foreach (TestData.TestTypes type in element.TestTypesRequired)
            {
                for (int i = 0; i < countPerOne; i++)
                {
                    testRequiredTypes.Enqueue(type);
                }
            }

            for (int i = 0; i < leftover; i++)
            {
                TestData.TestTypes typeRandom = element.TestTypesRequired[Random.Range(0, size)];
                testRequiredTypes.Enqueue(typeRandom);
            }
        }
    }
}
