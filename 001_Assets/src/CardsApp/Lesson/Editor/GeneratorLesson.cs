/*
 * Builds a lesson asynchronously from the options in DataForGenerateLesson. Create copies the
 * required picture and test-type lists into queues, fills generateElementsQueue with one action
 * per element, and starts a coroutine that runs those actions one at a time. Each action sets
 * isGenerationElement, and the next action waits until the element code clears it, which may
 * happen later inside a speech callback. Custom facts and tests take pictures and test types from
 * the shared queues in the order the actions run. Once the queue is empty, the elements are
 * shuffled and onDone receives the lesson.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    public abstract class GeneratorLesson : IGeneratorLesson
    {
        /// <summary>
        /// The lesson being filled, created anew on each Create call.
        /// </summary>
        protected LessonResponseData lesson;
        protected DataForGenerateLesson data;

        /// <summary>
        /// The number of elements added so far. It is the slot for the next element, it appears in
        /// generated names, and it is checked against data.Size.
        /// </summary>
        protected int currentElementIndex;

        /// <summary>
        /// FIFO queues of picture keys still to be placed in custom facts and custom tests; an
        /// empty queue falls back to random pictures.
        /// </summary>
        protected Queue<string> factRequiredPictures;
        protected Queue<string> testRequiredPictures;
        /// <summary>
        /// Required test types in order. An empty queue yields NotValidType, which leads to a
        /// random type.
        /// </summary>
        protected Queue<TestData.TestTypes> testRequiredTypes;

        /// <summary>
        /// Custom images and videos found on disk when Create ran; random custom picks come from
        /// these.
        /// </summary>
        protected List<string> imagesCustom;
        protected List<string> videosCustom;

        /// <summary>
        /// The user's speech library entries by sound type, read once per Create.
        /// </summary>
        protected List<string> microSpeeches;
        protected List<string> roboSpeeches;

        /// <summary>
        /// One action per element to generate, run in order by GenerateElementsFromQueue.
        /// </summary>
        protected Queue<System.Action> generateElementsQueue;

        /// <summary>
        /// True while an element action is running. Every path that ends an action (added, skipped
        /// or over the size cap) sets it back to false, and the next action does not start until it
        /// is false.
        /// </summary>
        protected bool isGenerationElement;

        protected System.Action<LessonResponseData> onDone;
        protected MicrophoneRecordHelper microphoneRecordHelper;

        protected LessonResponseData CreateNewLesson() => LessonResponseData.CreateNewLesson();

        /// <summary>
        /// Generation runs as a coroutine on data.Mono, so that component must be active.
        /// onDone fires after the queue drains and the lesson is shuffled.
        /// </summary>
        public void Create(DataForGeneration data)
        {
            this.onDone = data.OnDone;
            this.data = data.Data;
            this.microphoneRecordHelper = data.MicrophoneRecordHelper;

            generateElementsQueue = new Queue<System.Action>();

            // The queue constructors copy the lists, so dequeuing never changes the caller's data.
            factRequiredPictures = new Queue<string>(this.data.FactsCustomPicturesRequiredID);
            testRequiredPictures = new Queue<string>(this.data.TestsCustomPicturesRequiredID);
            testRequiredTypes = new Queue<TestData.TestTypes>(this.data.TestTypesRequired);

            imagesCustom = PictureRepository.Instance.GetCustomImagesOnHdd();
            videosCustom = PictureRepository.Instance.GetCustomVideoOnHdd();

            microSpeeches = PlayerSettings.GetUsersSpeechByType(SoundType.Micro).ToList();
            roboSpeeches = PlayerSettings.GetUsersSpeechByType(SoundType.Robot).ToList();

            lesson = CreateNewLesson();

            PrintInfo();

            // The queues and lists above must exist before this call, because the queued actions
            // and the subclass overrides read and fill them.
            this.FillQueueGenerationElements();

            // Starts the run on data.Mono; Create returns before any element has been generated.
            data.Mono.StartCoroutine(this.GenerateElementsFromQueue());
        }

        /// <summary>
        /// Base order is required library facts, then required library tests, then required custom
        /// elements; overrides call this first and append to it.
        /// </summary>
        protected virtual void FillQueueGenerationElements()
        {
            AddRequiredElements();
            AddRequiredCustomElements();
        }

        /// <summary>
        /// Each id becomes its own action, so a missing id only skips that one element.
        /// </summary>
        private void AddRequiredElements()
        {
            this.data.FactsRequiredID.ForEach(fact => {
                this.generateElementsQueue.Enqueue(() => AddRequiredFact(fact));
            });
            this.data.TestsRequiredID.ForEach(test =>
            {
                this.generateElementsQueue.Enqueue(() => AddRequiredTest(test));
            });
        }

        /// <summary>
        /// Enqueues one custom fact per required custom fact picture. It also enqueues one custom
        /// test per required test type and one per required test picture already in the queue.
        /// </summary>
        private void AddRequiredCustomElements()
        {
            this.data.FactsCustomPicturesRequiredID.ForEach(_ =>
            {
                this.generateElementsQueue.Enqueue(() => AddCustomFact());
            });
            this.data.TestTypesRequired.ForEach(_ =>
            {
                this.generateElementsQueue.Enqueue(() => AddCustomTest());

            });
            this.testRequiredPictures.ToList().ForEach(_ =>
            {
                this.generateElementsQueue.Enqueue(() => AddCustomTest());
            });
        }

        /// <summary>
        /// Waits until the previous action has cleared isGenerationElement, marks the next as
        /// running, then dequeues and invokes it. After the loop it waits once more, so the last
        /// element, which may finish inside a callback, is in the lesson before the shuffle.
        /// </summary>
        private IEnumerator GenerateElementsFromQueue()
        {
            while (generateElementsQueue.Count > 0)
            {
                yield return new CustomWaitForBoolean(() => isGenerationElement);
                isGenerationElement = true;
                generateElementsQueue.Dequeue()();
            }
            yield return new CustomWaitForBoolean(() => isGenerationElement);
            ShuffleElements();
            onDone(lesson);
        }

        /// <summary>
        /// Shuffles in place by swapping each position with a randomly drawn index, before onDone
        /// is called.
        /// </summary>
        private void ShuffleElements()
        {
            for (int i = 0, length = lesson.content.ObjectsInLesson.Count; i < length; i++)
            {
                int randomIndex = Random.Range(0, length - 1);
                lesson.content.ObjectsInLesson.SwapElements(i, randomIndex);
            }
        }

        /// <summary>
        /// An unknown id is logged and skipped; clearing the flag lets the next action run.
        /// </summary>
        private void AddRequiredFact(string id)
        {
            FactCard factCard = FactsController.Instance.GetFactCardById(id);
            if (factCard == null)
            {
                DebugExtension.LogWithAllocation($"GeneratorLesson cant find fact: {id}. Skip.");
                isGenerationElement = false;
                return;
            }
            SerializablePicturesData serializableData = CreateDefaultFact(factCard);
            AddSerializableElement(serializableData);
        }

        /// <summary>
        /// Takes a random library fact; this is used by the subclasses.
        /// </summary>
        protected void AddDefaultFact()
        {
            FactCard factCard = FactsController.Instance.GetRandomFact();
            SerializablePicturesData serializableData = CreateDefaultFact(factCard);
            AddSerializableElement(serializableData);
        }

        /// <summary>
        /// A library fact element uses the fact id as its name, "Fact" as markup and the first tag
        /// as type, with one image and no custom images or speeches.
        /// </summary>
        private SerializablePicturesData CreateDefaultFact(FactCard fact)
        {
            List<string> images = new List<string>() { fact.image };
            return new SerializablePicturesData(fact._id, "Fact", fact.tags[0],
                images, null, null);
        }

        /// <summary>
        /// Without explicit settings, this uses the lesson-wide speech flags together with the
        /// facts custom-picture flag. The element is added only when the speech callback runs,
        /// which may be after a network request or a recording.
        /// </summary>
        protected void AddCustomFact(SettingsElement settings = null)
        {
            if (settings == null)
            {
                settings = new SettingsElement()
                {
                    LibraryMicroSpeechesIncluded = data.LibraryMicroSpeechesIncluded,
                    LibraryRoboSpeechesIncluded = data.LibraryRoboSpeechesIncluded,
                    RoboSpeechesIncluded = data.RoboSpeechesIncluded,
                    MicroSpeechesIncluded = data.MicroSpeechesIncluded,
                    CustomPicturesIncluded = data.FactsCustomPicturesIncluded,
                };
            }

            GenerateSpeeche(settings, (speechContainer) =>
            {
                SerializablePicturesData serializableData = CreateCustomFact(settings, speechContainer);
                AddSerializableElement(serializableData);
            }, "FactRequest");
        }

        private SerializablePicturesData CreateCustomFact(SettingsElement settings, SpeechContainer speech)
        {
            string description = $"Сгенерированный факт №{currentElementIndex}";
            // The marker is added only when there is a micro speech and no robo speech.
            string appendMarker = string.IsNullOrEmpty(speech.RoboSpeech) && !string.IsNullOrEmpty(speech.MicroSpeech) ? "_MicroVoiceCreated" : "";
            string name = $"{description}{appendMarker}";
            string markUp = "FactRequest";
            string type = "";
            List<string> images = new List<string>();
            List<string> imagesCustom = new List<string>();

            // A robo speech is used when present; otherwise the micro speech is used, which may
            // itself be empty.
            string currentSpeech = string.IsNullOrEmpty(speech.RoboSpeech) ? speech.MicroSpeech : speech.RoboSpeech;
            List<string> speeches = new List<string>() { currentSpeech };

            // Fills one picture, taking a required one first, with videos allowed among custom
            // picks.
            FillElementPicturies(settings.CustomPicturesIncluded, factRequiredPictures, images, imagesCustom, 1, true);
            return new SerializablePicturesData(name, markUp, type, images, imagesCustom, speeches);
        }

        /// <summary>
        /// Uses the same skip rule as AddRequiredFact for an unknown id.
        /// </summary>
        private void AddRequiredTest(string id)
        {
            TestData test = TestsRepository.Instance.GetTestById(id);
            if (test == null)
            {
                DebugExtension.LogWithAllocation($"GeneratorLesson cant find test: {id}. Skip.");
                isGenerationElement = false;
                return;
            }
            SerializablePicturesData serializableData = CreateDefaultTest(test);
            AddSerializableElement(serializableData);
        }

        protected void AddDefaultTest()
        {
            TestData test = TestsRepository.Instance.GetRandomTest();
            SerializablePicturesData serializableData = CreateDefaultTest(test);
            AddSerializableElement(serializableData);
        }

        /// <summary>
        /// The type is the first tag, or empty when the test has none; the element uses the test's
        /// own images.
        /// </summary>
        private SerializablePicturesData CreateDefaultTest(TestData testData)
        {
            string type = testData.Tags.Count > 0 ? testData.Tags[0] : "";
            return new SerializablePicturesData(testData._id, "Test", type, testData.Images, null, null);
        }

        /// <summary>
        /// The required type is dequeued as soon as the action runs, before any speech work, so
        /// types are handed out in action order.
        /// </summary>
        protected void AddCustomTest(SettingsElement settings = null)
        {
            TestData.TestTypes requiredType = GetRequiredTypeTest();
            if (settings == null)
            {
                settings = new SettingsElement()
                {
                    LibraryMicroSpeechesIncluded = data.LibraryMicroSpeechesIncluded,
                    LibraryRoboSpeechesIncluded = data.LibraryRoboSpeechesIncluded,
                    RoboSpeechesIncluded = data.RoboSpeechesIncluded,
                    MicroSpeechesIncluded = data.MicroSpeechesIncluded,
                    CustomPicturesIncluded = data.TestsCustomPicturesIncluded,
                };
            }

            GenerateSpeeche(settings, (speechContainer) =>
            {
                SerializablePicturesData<TestRequestData> serializableData = CreateCustomTest(settings, speechContainer, requiredType);
                AddSerializableElement(serializableData);
            }, "TestRequest");
        }

        private SerializablePicturesData<TestRequestData> CreateCustomTest(
            SettingsElement settings, SpeechContainer speech,
            TestData.TestTypes type = TestData.TestTypes.NotValidType)
        {
            string description = $"Сгенерированный тест №{currentElementIndex}";
            string appendMarker = string.IsNullOrEmpty(speech.RoboSpeech) && !string.IsNullOrEmpty(speech.MicroSpeech) ? "_MicroVoiceCreated" : "";
            string name = $"{description}{appendMarker}";
            string markUp = "TestRequest";
            List<string> images = new List<string>();
            List<string> imagesCustom = new List<string>();

            string currentSpeech = string.IsNullOrEmpty(speech.RoboSpeech) ? speech.MicroSpeech : speech.RoboSpeech;
            List<string> speeches = new List<string>() { currentSpeech };

            // NotValidType means no type was required, so one is drawn through TestTypeByInt from
            // an int from 1 to 10, because the int upper bound of Random.Range is exclusive.
            type = type == TestData.TestTypes.NotValidType ? TestRequestManager.TestTypeByInt(Random.Range(1, 11)) : type;
            TestRequestData testRequestData = CreateRequestTest(type);
            // The picture count depends on the chosen type.
            int imageCount = TestRequestManager.CalculateteImagesByTestType(type, out bool hasVideo);

            // Tests pass includeVideo as false, so random custom picks come only from
            // imagesCustom.
            FillElementPicturies(settings.CustomPicturesIncluded, testRequiredPictures, images, imagesCustom, imageCount, false);
            return new SerializablePicturesData<TestRequestData>(name, markUp, description, images, imagesCustom, speeches, testRequestData);
        }

        /// <summary>
        /// In the answer layout, choice 0 is correct and no choice is marked incorrect.
        /// </summary>
        private TestRequestData CreateRequestTest(TestData.TestTypes type)
        {
            List<int> correctChoicies = new List<int>() { 0 };
            List<int> uncorrectChoicies = new List<int>();
            return new TestRequestData(type.ToString(), correctChoicies, uncorrectChoicies);
        }

        private TestData.TestTypes GetRequiredTypeTest()
        {
            if (testRequiredTypes.TryDequeue(out TestData.TestTypes type))
                return type;
            return TestData.TestTypes.NotValidType;
        }

        /// <summary>
        /// Once data.Size elements exist, further elements are dropped, but the flag is still
        /// cleared so the queue keeps draining. Otherwise the element goes into slot
        /// currentElementIndex and the index advances.
        /// </summary>
        private void AddSerializableElement(SerializablePicturesData serializableData)
        {
            if (currentElementIndex >= data.Size)
            {
                isGenerationElement = false;
                return;
            }

            this.lesson.content.AddElementToLesson(serializableData, currentElementIndex, true);
            currentElementIndex++;
            isGenerationElement = false;
        }

        /// <summary>
        /// An empty string means the queue is empty; FillElementPicturies checks for exactly that.
        /// </summary>
        protected string GetRequiredPicture(Queue<string> queue)
        {
            if (queue.TryDequeue(out string picture))
                return picture;
            return string.Empty;
        }

        /// <summary>
        /// Rolls from 0 to 100, and a roll of 50 or less picks a custom picture, which is 51 of 101
        /// rolls. With custom pictures off the roll is int.MaxValue, so it never picks custom. An
        /// empty custom result falls back to a library picture.
        /// </summary>
        protected string GetRandomPicture(bool includedCustomPictures, bool includeVideo)
        {
            int chanceToGetCustom = includedCustomPictures ? Random.Range(0, 101) : int.MaxValue;
            bool hasCustom = chanceToGetCustom <= 50;
            string picture = hasCustom ? GetCustomPicture(includeVideo) : GetDefaultPicture();
            picture = string.IsNullOrEmpty(picture) ? GetDefaultPicture() : picture;
            return picture;
        }

        /// <summary>
        /// Picks a random key from the picture repository's dictionary.
        /// </summary>
        protected string GetDefaultPicture()
        {
            return PictureRepository.Instance.PictureList.Dictionary.Keys.ToList().GetRandomElement();
        }

        /// <summary>
        /// With includeVideo false the roll is int.MaxValue, so the pick comes from imagesCustom.
        /// Otherwise a roll above 50 picks from imagesCustom and a roll of 50 or less picks from
        /// videosCustom.
        /// </summary>
        protected string GetCustomPicture(bool includeVideo)
        {
            int randomChanceToGetVideo = includeVideo ? Random.Range(0, 101) : int.MaxValue;
            bool hasVideo = randomChanceToGetVideo > 50;
            return hasVideo ? imagesCustom.GetRandomElement() : videosCustom.GetRandomElement();
        }

        /// <summary>
        /// For each of imageCount slots, a queued required picture is used first, or else a random
        /// one. Any picture the repository reports as custom is also added to customImages.
        /// </summary>
        protected void FillElementPicturies(bool includedCustomPictures, Queue<string> requiredPictures,
            List<string> images, List<string> customImages, int imageCount, bool includeVideo)
        {
            for (int i = 0; i < imageCount; i++)
            {
                string requiredPicture = GetRequiredPicture(requiredPictures);
                string picture = requiredPicture != "" ? requiredPicture : GetRandomPicture(includedCustomPictures, includeVideo);
                images.Add(picture);
                if (PictureRepository.Instance.IsCustomImage(picture))
                {
                    customImages.Add(picture);
                }
            }
        }

        /// <summary>
        /// With no speech wanted, success runs at once with a default container. Otherwise the
        /// library is used when a library is enabled and a roll from 0 to 100 is at most
        /// chanceToGet; if not, a new speech is generated. chanceToGet starts at 50 and rises by 25
        /// for each of micro and robo generation that is off. Both on gives 50 (51 of 101 rolls),
        /// one on gives 75, and both off gives 100, which always picks the library.
        /// </summary>
        private void GenerateSpeeche(SettingsElement settings, System.Action<SpeechContainer> success, string requestType)
        {
            if(!settings.HasSpeech)
            {
                success(default);
                return;
            }

            bool hasLibrary = settings.LibraryMicroSpeechesIncluded || settings.LibraryRoboSpeechesIncluded;
            int speechChance = Random.Range(0, 101);
            int chanceToGet = 50;
            chanceToGet += settings.MicroSpeechesIncluded ? 0 : 25;
            chanceToGet += settings.RoboSpeechesIncluded ? 0 : 25;

            if(hasLibrary && speechChance <= chanceToGet)
            {
                success(PickLibrarySpeeches(settings));
            }
            else
            {
                GenerateSpeech(settings, success, requestType);
            }
        }

        /// <summary>
        /// With both libraries on, a coin flip fills exactly one side. With one library on, only
        /// that side is filled, and the other stays empty.
        /// </summary>
        private SpeechContainer PickLibrarySpeeches(SettingsElement settings)
        {
            SpeechContainer speeches = new SpeechContainer()
            {
                MicroSpeech = string.Empty,
                RoboSpeech = string.Empty
            };
            if(settings.LibraryRoboSpeechesIncluded && settings.LibraryMicroSpeechesIncluded)
            {
                if(Random.Range(0, 100) < 50)
                {
                    speeches.RoboSpeech = roboSpeeches.GetRandomElement();
                }
                else
                {
                    speeches.MicroSpeech = microSpeeches.GetRandomElement();
                }
            }
            else
            {
                if (settings.LibraryRoboSpeechesIncluded)
                {
                    speeches.RoboSpeech = roboSpeeches.GetRandomElement();
                }
            
                if (settings.LibraryMicroSpeechesIncluded)
                {
                    speeches.MicroSpeech = microSpeeches.GetRandomElement();
                }
            }

            return speeches;
        }

        /// <summary>
        /// With both kinds on, it picks robo or micro with a 50/50 chance; with one kind on, only
        /// that kind is generated.
        /// </summary>
        private void GenerateSpeech(SettingsElement settings, System.Action<SpeechContainer> success, string requestType)
        {
            if(settings.MicroSpeechesIncluded && settings.RoboSpeechesIncluded)
            {
                if(Random.Range(0, 100) < 50)
                {
                    GenerateRoboSpeech(success, requestType);
                }
                else
                {
                    GenerateMicroSpeech(success);
                }
            }
            else
            {
                if (settings.RoboSpeechesIncluded)
                {
                    GenerateRoboSpeech(success, requestType);
                }
                if (settings.MicroSpeechesIncluded)
                {
                    GenerateMicroSpeech(success);
                }
            }
        }

        /// <summary>
        /// Requests a robo voice with fixed text in the current language, lowercased. The female
        /// flag is false for fact requests and true otherwise. On success the returned id is tagged
        /// and passed on as RoboSpeech. On failure success still gets a default container, so the
        /// element is added and the queue moves on.
        /// </summary>
        private void GenerateRoboSpeech(System.Action<SpeechContainer> success, string requestType)
        {
            string speechText = "Я был сгенирирован с помощью генератора урока";
            Pair typePair = new Pair("SoundType", SoundType.Robot.ToString());
            CreateVoiceRequest createVoiceRequest = new CreateVoiceRequest
            {
                text = speechText,
                tags = new List<Pair>() { typePair },
                language = LanguageControl.languagecontrol.Language.ToString().ToLower(),
                female = requestType != "FactRequest"
            };
            FactRequestManager.Instance.RecordNewRoboVoice(createVoiceRequest, (speechID) =>
            {
                string tag = "Сгенерирована";
                SpeechContainer speech = new SpeechContainer()
                {
                    MicroSpeech = string.Empty,
                    RoboSpeech = speechID
                };
                CustomMarkup.Instance.SetTag(speechID, tag);
                success(speech);
            }, () =>
            {
                success(default);
            });
        }

        /// <summary>
        /// The helper records and uploads the clip, then calls success itself.
        /// </summary>
        private void GenerateMicroSpeech(System.Action<SpeechContainer> success)
        {
            microphoneRecordHelper.StarRecord(success);
        }

        private void PrintInfo()
        {
            DebugExtension.LogWithAllocation($"{nameof(GeneratorLesson)} generating lesson with configurate: {data}");
        }
    }
}
