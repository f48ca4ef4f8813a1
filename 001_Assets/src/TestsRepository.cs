/*
 * Keeps the catalogue of tests: it is loaded and saved through the Persistable base, fetched from
 * the server per logged-in product, and trimmed to the packs that DLCsRepository allows. After
 * loading, Start or ReloadTests filters the items and then fills the lookups by pack, by tag and
 * by availability, in that order. Tests whose pictures or speech clips are missing wait in
 * LoadingTests. The picture and sound loaders report new files through RemoveByPicture,
 * RemoveBySpeech and CheckContentLoadingAll, and each test that then has all its resources moves
 * into the lookups and raises the static events. The lookups also serve searches by tag, theme,
 * stage, picture and word prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Authorization;
using ClosureTree;
using static Statistics;
using UnityEngine;
using UniRx.Async;

public class TestsRepository : Persistable, IUploadedContentRepository
{
	public static event Action OnLoadingInfoUpdated = delegate
	{
	};

	public static event Action<string> OnTestLoaded = delegate
	{
	};

	private TestsObject _tests;

	/// <summary>
	/// Tests handed in by AddUnknownTestFromServer; they stay outside every lookup and are found
	/// only through GetUnknownTest or UnknownListTestIndex.
	/// </summary>
	private readonly List<TestData> unknownTestsFromServer = new List<TestData>();

	public static TestsRepository Instance;

	[SerializeField]
	private TextAsset _textAsset;

	/// <summary>
	/// Tests still waiting for pictures or clips. Entries leave only through
	/// RemoveSpecificTestFromLoading, once HasResourcesForTests passes.
	/// </summary>
	public readonly HashSet<TestData> LoadingTests = new HashSet<TestData>();

	public bool DownloadingProcessExecuting => LoadingTests.Any();

	public int LoadingContentCount => LoadingTests.Count;

	public Dictionary<string, TestData> AvailableTests = new Dictionary<string, TestData>();

	/// <summary>
	/// Key is a stage index and the value is that stage's tests; AddTestToTestsByStage computes
	/// each stage once.
	/// </summary>
	public Dictionary<int, List<TestData>> AvailableTestsByStageProgress = new Dictionary<int, List<TestData>>();

	public Dictionary<string, TestData> AvailableTestsStageSort = new Dictionary<string, TestData>();

	public Dictionary<string, List<TestData>> TestsByDlc = new Dictionary<string, List<TestData>>();

	public Dictionary<string, List<TestData>> TestsByTag = new Dictionary<string, List<TestData>>();

	private readonly HashSet<string> allPicturesInTests = new HashSet<string>();

	private readonly HashSet<string> allPicturesInAvailableTests = new HashSet<string>();

	private string _externalPath;

	private const string PATH_WIN = "\\tests.json";

	private const string PATH_LIN = "/tests.json";

	private const string BASE_URL = "/game/course/knowledge/tests/object/";

	public List<TestData> AllTestsUnFiltered => _tests.items;

	/// <summary>
	/// Built on the first read that finds the set empty, then returned as it is, so tests added to
	/// the catalogue later are not picked up.
	/// </summary>
	public HashSet<string> AllPicturesInTests
	{
		get
		{
			if (allPicturesInTests.Count > 0)
			{
				return allPicturesInTests;
			}
			foreach (string picture in _tests.items.SelectMany((TestData test) => from image in test.Images
				where !string.IsNullOrEmpty(image) && !allPicturesInTests.Contains(image)
				select image))
			{
				allPicturesInTests.Add(picture);
			}
			return allPicturesInTests;
		}
	}

	/// <summary>
	/// Unlike AllPicturesInTests this rescans on every read and only adds, so pictures of tests
	/// that have left AvailableTests stay in the set.
	/// </summary>
	public HashSet<string> AllPicturesInAvailableTests
	{
		get
		{
			foreach (string picture in AvailableTests.Values.SelectMany((TestData test) => from image in test.Images
				where !string.IsNullOrEmpty(image) && !allPicturesInAvailableTests.Contains(image)
				select image))
			{
				allPicturesInAvailableTests.Add(picture);
			}
			return allPicturesInAvailableTests;
		}
	}

	private void Start()
	{
		SubscribeOnContentManipulator();
		// Load runs only when nothing has been parsed yet, and filtering must come before the
		// lookups are filled.
		ContentVersionController.Instance.CheckUpdatedOtherLink(delegate
		{
			if (_tests == null)
			{
				Load();
			}
			FilterAndInitTests();
		});
	}

	private void SubscribeOnContentManipulator()
	{
		SoundResourceLoader.Instance.AddUploadedContentRepository(this);
		PictureRepository.Instance.AddUploadedContentRepository(this);
	}

	/// <summary>
	/// Filtering comes first, so tests from packs that DLCsRepository rejects never reach any
	/// lookup. When all content is immediately available, every remaining test counts as available;
	/// otherwise InitAvailableTests checks pack validity and resources.
	/// </summary>
	private void FilterAndInitTests()
	{
		FilterByProductsTestsObject();
		if (VersionController.Instance.AllContentImmediatlyAvailable)
		{
			InitAllTestsAsIfAvailable();
		}
		else
		{
			InitAvailableTests();
		}
	}

	/// <summary>
	/// The dictionaries are cleared before the lookups are filled again, because the init methods
	/// use Add on AvailableTests, and Add throws on a key that is already present.
	/// </summary>
	public void ReloadTests()
	{
		_tests = null;
		Load();
		ClearTestDictionaries();
		FilterAndInitTests();
	}

	private void Awake()
	{
		// The first instance becomes the singleton. A later one replaces it only when
		// PreloaderContent.outOfAccount is set; otherwise the later one destroys its own
		// GameObject and skips the path setup.
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			if (!PreloaderContent.outOfAccount)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			Instance = this;
		}
		_externalPath = Application.persistentDataPath + PATH_LIN;
	}

	private void InitAllTestsAsIfAvailable()
	{
		foreach (TestData test in _tests.items)
		{
			ChangeExtensionTestImages(test);
			AddTestToTestByDlc(test);
			AddTestToTestByTag(test);
			AvailableTests.Add(test.GetId(), test);
		}
		GetTestsSounds();
	}

	/// <summary>
	/// The first pass indexes every item by pack and tag, even items that are not available, so
	/// searches and loading by pack can still reach them.
	/// </summary>
	private async void InitAvailableTests()
	{
		foreach (TestData test in _tests.items)
		{
			ChangeExtensionTestImages(test);
			AddTestToTestByDlc(test);
			AddTestToTestByTag(test);
			if (DLCInfoRepositoryContainer.Instance.mainProductController.IsDLcValidForTest(test))
			{
				AvailableTests.Add(test.GetId(), test);
			}
		}
		// The second pass looks on a worker thread for items whose pack is not valid but whose
		// pictures and clips are already on hand, and they are added on the main thread afterwards.
		// Shuffling waits until this pass has finished.
		List<TestData> items = _tests.items;
		// The ids and the found items are copied into locals, so the worker thread only reads this
		// snapshot and never writes to AvailableTests.
		HashSet<string> availableIds = new HashSet<string>(AvailableTests.Keys);
		List<TestData> found = new List<TestData>();
		await UniTask.Run(delegate
		{
			foreach (TestData item in from _test in items
				where !availableIds.Contains(_test._id)
				select _test)
			{
				if (HasResourcesForTests(item))
				{
					found.Add(item);
				}
			}
		});
		foreach (TestData item in found)
		{
			// This check repeats on the main thread because AvailableTests may have gained these
			// ids while the worker was running.
			if (!AvailableTests.ContainsKey(item._id))
			{
				AvailableTests.Add(item._id, item);
			}
		}
		GetTestsSounds();
		RandomizeSortAllTestDictionary();
	}

	/// <summary>
	/// Stages 0 through QuestController.Instance.Stage are each filled once. For example, with
	/// Stage at 2 and stage 0 already stored, only stages 1 and 2 are computed on the worker thread
	/// and merged afterwards.
	/// </summary>
	public async void AddTestToTestsByStage()
	{
		HashSet<int> filledStages = new HashSet<int>(AvailableTestsByStageProgress.Keys);
		Dictionary<int, List<TestData>> newStages = new Dictionary<int, List<TestData>>();
		await UniTask.Run(delegate
		{
			for (int j = 0; j <= QuestController.Instance.Stage; j++)
			{
				if (!filledStages.Contains(j))
				{
					GameStageData gameStageData = GameStagesControllersContainer.Instance.CurrentGameStages[j];
					newStages.Add(j, FilterByTagsAndOrder(gameStageData.tags, gameStageData.orderMin, gameStageData.orderMax).Values.ToList());
				}
			}
		});
		foreach (KeyValuePair<int, List<TestData>> newStage in newStages)
		{
			if (!AvailableTestsByStageProgress.ContainsKey(newStage.Key))
			{
				AvailableTestsByStageProgress.Add(newStage.Key, newStage.Value);
			}
		}
		// AvailableTestsStageSort collects the tests of every stored stage with no duplicate ids,
		// so a test shared by two stages appears once.
		foreach (TestData stageTest in from testList in AvailableTestsByStageProgress.Values
			from test in testList
			where !AvailableTestsStageSort.ContainsKey(test._id)
			select test)
		{
			AvailableTestsStageSort.Add(stageTest._id, stageTest);
		}
	}

	private void GetTestsSounds()
	{
	}

	private void AddTestToTestByDlc(TestData testData)
	{
		if (!TestsByDlc.ContainsKey(testData.dlc))
		{
			TestsByDlc.Add(testData.dlc, new List<TestData>());
		}
		// Duplicates are detected by _id rather than by reference, so a re-added copy of a test
		// does not appear twice in its pack's list.
		if (!TestsByDlc[testData.dlc].Exists((TestData fact) => fact._id == testData._id))
		{
			TestsByDlc[testData.dlc].Add(testData);
		}
	}

	private void AddTestToTestByTag(TestData testData)
	{
		foreach (string tag in testData.Tags)
		{
			if (!TestsByTag.ContainsKey(tag))
			{
				TestsByTag.Add(tag, new List<TestData>());
			}
			if (!TestsByTag[tag].Exists((TestData fact) => fact._id == testData._id))
			{
				TestsByTag[tag].Add(testData);
			}
		}
	}

	/// <summary>
	/// Only tests that belong to a pack are changed. Any image name not found among the built-in
	/// resource pictures is swapped in place for its PNG name, so the same TestData object shows
	/// the new name everywhere it is held.
	/// </summary>
	private void ChangeExtensionTestImages(TestData testData)
	{
		if (string.IsNullOrEmpty(testData.dlc))
		{
			return;
		}
		for (int i = 0; i < testData.Images.Count; i++)
		{
			if (!PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(testData.Images[i]))
			{
				testData.Images[i] = PictureRepository.ChangeExtensionToPNG(testData.Images[i]);
			}
		}
	}

	/// <summary>
	/// Unlike ReloadTests, this neither reloads nor filters; it rebuilds the lookups from the items
	/// already in memory.
	/// </summary>
	public void RebuildTests()
	{
		ClearTestDictionaries();
		InitAvailableTests();
	}

	private void ClearTestDictionaries()
	{
		TestsByTag.Clear();
		TestsByDlc.Clear();
		AvailableTests.Clear();
	}

	private void FilterByProductsTestsObject()
	{
		// Replaces the item list itself, so GetTestById, GetRandomTest and the word searches only
		// see tests from packs that pass CheckAvailabilityContent.
		_tests.items = _tests.items.Where((TestData test) => DLCsRepository.Instance.CheckAvailabilityContent(test.dlc)).ToList();
	}

	/// <summary>
	/// afterPurchase true makes every test of the pack wait in LoadingTests, even when its files
	/// are already on hand.
	/// </summary>
	public void PrepareLoadConentFromDLC(string dlc)
	{
		if (!TestsByDlc.ContainsKey(dlc))
		{
			Debug.Log("Not Found Tests by dlc: " + dlc);
			return;
		}
		List<TestData> dlcTests = TestsByDlc[dlc];
		if (dlcTests.Count < 1)
		{
			return;
		}
		foreach (TestData test in dlcTests)
		{
			AddTestToLoading(test, afterPurchase: true);
		}
	}

	public void AddLoadingContentByDLC(IEnumerable<string> DLCs)
	{
		foreach (string dLC in DLCs)
		{
			if (!TestsByDlc.ContainsKey(dLC))
			{
				Debug.Log("Not Found Tests by dlc: " + dLC);
				continue;
			}
			foreach (TestData dlcTest in TestsByDlc[dLC])
			{
				AddTestToLoading(dlcTest, afterPurchase: false);
			}
		}
	}

	public void CheckContentLoadingAll()
	{
		// The set is copied first, because removing a test from it inside the loop would otherwise
		// break the enumeration.
		TestData[] loadingTests = LoadingTests.ToArray();
		foreach (TestData test in loadingTests)
		{
			RemoveSpecificTestFromLoading(test);
		}
	}

	public void PrepareForDownloadFromPictures(IEnumerable<string> pictures)
	{
		// Only the player's own packs are searched, so pictures that belong to other packs queue
		// nothing.
		Dictionary<string, TestData> dictionary = FindTestsByPictures(DLCsRepository.Instance.MyDLCs, pictures.ToList());
		foreach (KeyValuePair<string, TestData> item in dictionary)
		{
			AddTestToLoading(item.Value, afterPurchase: false);
		}
	}

	/// <summary>
	/// A test already waiting is ignored. Outside a purchase, a test whose resources are already
	/// present goes straight into the lookups and never enters LoadingTests.
	/// </summary>
	private void AddTestToLoading(TestData testData, bool afterPurchase)
	{
		if (!LoadingTests.Contains(testData))
		{
			if (!afterPurchase && HasResourcesForTests(testData))
			{
				AddTestToEntities(testData);
			}
			else
			{
				LoadingTests.Add(testData);
			}
		}
	}

	public string[] GetLoadingContentDLC()
	{
		// Gives one entry per waiting test, so a pack name repeats once for each of its tests.
		return LoadingTests.Select((TestData test) => test.dlc).ToArray();
	}

	public void RemoveBySpeech(string speech)
	{
		TestData[] foundTests = FiltredLoadingFacts((TestData test) => HasSpeechInTest(test, speech));
		foreach (TestData testData in foundTests)
		{
			Debug.Log("Remove Test + id " + testData._id + " by speech: " + speech);
			RemoveSpecificTestFromLoading(testData);
		}
	}

	public void RemoveByPicture(string picture)
	{
		TestData[] foundTests = FiltredLoadingFacts((TestData test) => test.Images.Contains(picture));
		foreach (TestData testData in foundTests)
		{
			Debug.Log("Remove Test + id " + testData._id + " by picture: " + picture);
			RemoveSpecificTestFromLoading(testData);
		}
	}

	/// <summary>
	/// Returns an array rather than a lazy query, so callers can remove the matches from
	/// LoadingTests while looping over them.
	/// </summary>
	private TestData[] FiltredLoadingFacts(Func<TestData, bool> predicate)
	{
		if (LoadingTests.Count < 1)
		{
			return new TestData[0];
		}
		return LoadingTests.Where(predicate).ToArray();
	}

	private void RemoveSpecificTestFromLoading(TestData test)
	{
		// Remove returns false for a test that is not waiting, so a test that is not in the set
		// raises no events. AddTestToEntities registers the pack key, which the TestsByDlc lookup
		// below relies on. A save follows only once every test of that pack is available.
		if (HasResourcesForTests(test) && LoadingTests.Remove(test))
		{
			Debug.Log("Remove test in testLoading: " + test._id + " testLoadingCount: " + LoadingTests.Count);
			AddTestToEntities(test);
			InvokeEventsAfterTestLoaded(test._id);
			if (TestsByDlc[test.dlc].All((TestData testData) => AvailableTests.ContainsKey(testData._id)))
			{
				SaveController.Instance.SaveObject();
			}
		}
	}

	private void InvokeEventsAfterTestLoaded(string testId)
	{
		TestsRepository.OnLoadingInfoUpdated?.Invoke();
		TestsRepository.OnTestLoaded?.Invoke(testId);
	}

	private void AddTestToEntities(TestData testData)
	{
		ChangeExtensionTestImages(testData);
		if (!CheckAvailableTest(testData._id))
		{
			AvailableTests.Add(testData._id, testData);
		}
		AddTestToTestByDlc(testData);
		AddTestToTestByTag(testData);
	}

	private bool HasSpeechInTest(TestData testData, string speech)
	{
		return testData.Idle.Contains(speech) || testData.Wrong.Contains(speech) || testData.Quest == speech || testData.Right == speech;
	}

	/// <summary>
	/// Pictures count as present when the built-in list maps them to a value above -1, or when the
	/// file is on disk; a disk hit is also recorded in PictureList. Then the Quest clip is always
	/// required, Right only when set, and each non-empty Idle and Wrong clip is required. For
	/// example, an item with one picture on disk, a Quest clip, an empty Right and Idle ["", "x"]
	/// needs only the Quest clip and "x" to be found.
	/// </summary>
	private bool HasResourcesForTests(TestData data)
	{
		Language currentLanguage = LanguageControl.languagecontrol.Language;
		bool result = false;
		bool hasPictures = false;
		foreach (string image in data.Images)
		{
			if (string.IsNullOrEmpty(image))
			{
				continue;
			}
			if (PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image) && PictureRepository.Instance.FromResourcesPictureList.Dictionary[image] > -1)
			{
				hasPictures = true;
				continue;
			}
			if (PictureRepository.Instance.PictureExistHdd(image))
			{
				PictureRepository.Instance.PictureList.OnUpdate(image, 0);
				hasPictures = true;
				continue;
			}
			// One missing picture ends the check. An item with no pictures at all leaves hasPictures
			// false and is never reported as present.
			hasPictures = false;
			break;
		}
		if (hasPictures)
		{
			result = (SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(data.Quest, currentLanguage) && (string.IsNullOrEmpty(data.Right) || SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(data.Right, currentLanguage)) && (data.Idle.Count < 1 || data.Idle.All((string speech) => string.IsNullOrEmpty(speech) || SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(speech, currentLanguage))) && (data.Wrong.Count < 1 || data.Wrong.All((string speech) => string.IsNullOrEmpty(speech) || SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(speech, currentLanguage))));
		}
		return result;
	}

	public bool ContainsDLC(string dlc)
	{
		return TestsByDlc.ContainsKey(dlc);
	}

	public bool CheckTestImageByDlc(string dlc, string image)
	{
		if (TestsByDlc.ContainsKey(dlc))
		{
			return TestsByDlc[dlc].Any((TestData test) => test.Images.Contains(image));
		}
		return false;
	}

	public bool CheckAvailableTest(string id)
	{
		return AvailableTests.ContainsKey(id);
	}

	/// <summary>
	/// Picks only among tests whose Order passes IsWithinRange(0, int.MaxValue), from the whole
	/// filtered catalogue rather than only from available tests.
	/// </summary>
	public TestData GetRandomTest()
	{
		return _tests.items.GetRandomElement((TestData test) => test.Order.IsWithinRange(0, int.MaxValue));
	}

	public TestData GetTestById(string id)
	{
		return _tests.items.FirstOrDefault((TestData test) => test._id == id);
	}

	public TestData GetTestByImage(string image)
	{
		return _tests.items.FirstOrDefault((TestData test) => test.Images.Contains(image));
	}

	public List<TestData> GetTestsByImage(string image)
	{
		return _tests.items.Where((TestData test) => test.Images.Contains(image)).ToList();
	}

	public string[] GetTestProduct(string id)
	{
		return GetProducts(GetTestById(id));
	}

	public string[] GetTestProductByPicture(string image)
	{
		return GetProducts(GetTestByImage(image));
	}

	/// <summary>
	/// An unknown test gives a one-element array holding an empty string, not an empty array.
	/// </summary>
	private static string[] GetProducts(TestData test)
	{
		if (test == null)
		{
			return new string[1] { string.Empty };
		}
		return DLCsRepository.Instance.GetProductsForDlc(test.dlc);
	}

	/// <summary>
	/// In the Cards build up to stage 3, the dictionaries and tag lists are ordered by the test
	/// comparers before Shuffle is applied. In every other case they are only shuffled. The two
	/// dictionaries are reassigned with the results.
	/// </summary>
	public void RandomizeSortAllTestDictionary()
	{
		if (VersionController.Instance.Build == Build.Cards && QuestController.Instance.Stage <= 3)
		{
			AvailableTests = AvailableTests.OrderByDescending<KeyValuePair<string, TestData>, KeyValuePair<string, TestData>>((KeyValuePair<string, TestData> test) => test, new TestsComparatorDictionary()).ToDictionary((KeyValuePair<string, TestData> _test) => _test.Key, (KeyValuePair<string, TestData> _test) => _test.Value).Shuffle();
			AvailableTestsStageSort = AvailableTestsStageSort.OrderByDescending<KeyValuePair<string, TestData>, KeyValuePair<string, TestData>>((KeyValuePair<string, TestData> test) => test, new TestsComparatorDictionary()).ToDictionary((KeyValuePair<string, TestData> _test) => _test.Key, (KeyValuePair<string, TestData> _test) => _test.Value).Shuffle();
			List<string> tags = TestsByTag.Keys.ToList();
			for (int j = 0; j < tags.Count; j++)
			{
				TestsByTag[tags[j]].Sort(new TestsComparatorList());
				TestsByTag[tags[j]].Shuffle();
			}
		}
		else
		{
			AvailableTests = AvailableTests.Shuffle();
			AvailableTestsStageSort = AvailableTestsStageSort.Shuffle();
			List<string> tags = TestsByTag.Keys.ToList();
			for (int j = 0; j < tags.Count; j++)
			{
				TestsByTag[tags[j]].Shuffle();
			}
		}
	}

	public void AddUnknownTestFromServer(TestData test)
	{
		ChangeExtensionTestImages(test);
		unknownTestsFromServer.Add(test);
	}

	/// <summary>
	/// Returns -1 when the id is absent; GetUnknownTest turns that into null.
	/// </summary>
	public int UnknownListTestIndex(string id)
	{
		return unknownTestsFromServer.FindIndex((TestData test) => test._id == id);
	}

	public TestData GetUnknownTest(string id)
	{
		int index = UnknownListTestIndex(id);
		if (index >= 0)
		{
			return unknownTestsFromServer[index];
		}
		return null;
	}

	/// <summary>
	/// An item passes only if it has every requested tag and its Order lies between min and max
	/// inclusive. For example, tags [a, b] accept an item tagged [a, b, c], because the
	/// intersection count of 2 equals 2, but reject one tagged [a]. An empty tag list lets every
	/// item in the range through.
	/// </summary>
	private Dictionary<string, TestData> FilterByTagsAndOrder(List<string> tags, int min, int max)
	{
		return (from item in AvailableTests.Values
			where item.Tags.Intersect(tags).Count() == tags.Count && min <= item.Order && item.Order <= max
			select item).ToDictionary((TestData item) => item._id);
	}

	public bool HaveAnyNestedTestInTheme(string theme)
	{
		IEnumerable<TestData> source = GetTestsIncludeNested(theme);
		if (ProductFilter.ProductFilterPredicate != null)
		{
			source = source.Where((TestData test) => ProductFilter.ProductFilterPredicate(test.dlc));
		}
		return source.Count() > 0;
	}

	public IEnumerable<TestData> GetTestsIncludeNested(string tag)
	{
		// Includes the theme itself as well as every nested theme, so a theme with no children
		// still returns its own tests.
		List<string> inter = (from x in TagRepository.Instance.ThemesTree.GetNestedThemes(tag)
			select x.Data).ToList();
		inter.Add(tag);
		return GetTestsByTags(inter);
	}

	public IEnumerable<TestData> GetTestsByTagAndFilteredByOrder(string tag)
	{
		// The OrderBy is stable and false sorts before true, so available tests come first and
		// each group keeps its tag-list order.
		return from test in GetTestsByTag(tag)
			where test.Order.IsWithinRange(0, int.MaxValue)
			orderby !CheckAvailableTest(test._id)
			select test;
	}

	/// <summary>
	/// Returns a copy, so callers can change the result without touching the TestsByTag lookup.
	/// </summary>
	public List<TestData> GetTestsByTag(string tag)
	{
		if (TestsByTag.ContainsKey(tag))
		{
			return new List<TestData>(TestsByTag[tag]);
		}
		return new List<TestData>();
	}

	/// <summary>
	/// Merges the tag lists in the order of the themes, keeping each test once, at the place where
	/// it first appears. An unknown theme contributes nothing.
	/// </summary>
	public IEnumerable<TestData> GetTestsByTags(List<string> themes)
	{
		List<TestData> tests = new List<TestData>();
		foreach (string key in themes)
		{
			List<TestData> value;
			List<TestData> source = (TestsByTag.TryGetValue(key, out value) ? value : new List<TestData>());
			foreach (TestData tagTest in from test in source
				where !tests.Contains(test)
				select test)
			{
				tests.Add(tagTest);
			}
		}
		return tests;
	}

	/// <summary>
	/// Only the given packs that have indexed tests are searched. Pictures that match no test are
	/// skipped, and each matching test is kept once by _id, so a test holding two of the pictures
	/// is added only once.
	/// </summary>
	public Dictionary<string, TestData> FindTestsByPictures(List<string> dlcList, List<string> pictures)
	{
		if (dlcList.Count < 1)
		{
			return new Dictionary<string, TestData>();
		}
		List<TestData> listFromDlc = new List<TestData>();
		foreach (string item2 in dlcList.Where((string _dlc) => TestsByDlc.ContainsKey(_dlc)))
		{
			listFromDlc.AddRange(TestsByDlc[item2]);
		}
		List<TestData> filteredByPurchases = new List<TestData>();
		using (IEnumerator<string> enumerator = (from pic in pictures
			where listFromDlc.Any((TestData test) => test.Images.Contains(pic))
			select pic).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string pic = enumerator.Current;
				filteredByPurchases.AddRange(listFromDlc.FindAll((TestData test) => test.Images.Contains(pic)).Where((TestData _test) => filteredByPurchases.All((TestData data) => data._id != _test._id)));
			}
		}
		Dictionary<string, TestData> dictionary = new Dictionary<string, TestData>();
		{
			foreach (TestData item in from testData in filteredByPurchases
				where !dictionary.ContainsKey(testData._id)
				select testData)
			{
				dictionary.Add(item._id, item);
			}
			return dictionary;
		}
	}

	/// <summary>
	/// Word-prefix matches over the filtered catalogue are computed on a worker thread, and matches
	/// by theme name are appended afterwards. Distinct removes tests that both searches returned.
	/// </summary>
	public async UniTask<List<TestData>> FilterByWords(List<string> partsOfWord)
	{
		List<TestData> testsList = await FilterByPartOfWord(partsOfWord);
		testsList.AddRange(TestsByThemeInWords(partsOfWord));
		return testsList.Distinct().ToList();
	}

	private async UniTask<List<TestData>> FilterByPartOfWord(List<string> partsOfWord)
	{
		List<TestData> testsList = new List<TestData>();
		await UniTask.Run(delegate
		{
			if (ProductFilter.ProductFilterPredicate == null)
			{
				testsList = _tests.items.Where((TestData test) => test.AnyWordStartByPartOfWord(partsOfWord)).ToList();
			}
			else
			{
				testsList = _tests.items.Where((TestData test) => ProductFilter.ProductFilterPredicate(test.dlc) && test.AnyWordStartByPartOfWord(partsOfWord)).ToList();
			}
		});
		return testsList;
	}

	public List<TestData> TestsByThemeInWords(List<string> partsOfWord)
	{
		List<TestData> tests = new List<TestData>();
		// Parts of three characters or fewer are ignored. For each longer part, only the first
		// deck whose localized name starts with it, ignoring case, adds its tests, because of the
		// break.
		foreach (string partOfWord in from part in partsOfWord
			where !string.IsNullOrEmpty(part) && part.Length > 3
			select part)
		{
			foreach (KeyValuePair<string, string> item in from deck in TagRepository.Instance.FilteredDeckSounds
				where TestsByTag.ContainsKey(deck.Key) && LanguageControl.languagecontrol.GetbyIndex(deck.Value).StartsWith(partOfWord, StringComparison.OrdinalIgnoreCase)
				select deck)
			{
				tests.AddRange(TestsByTag[item.Key]);
				break;
			}
		}
		return tests.Distinct().ToList();
	}

	/// <summary>
	/// An unknown theme returns null here, while GetTestsByTag returns an empty list for the same
	/// case.
	/// </summary>
	public List<TestData> FilterFromThemeByPartOfWord(string theme, List<string> partsOfWord)
	{
		if (!TestsByTag.ContainsKey(theme))
		{
			return null;
		}
		if (ProductFilter.ProductFilterPredicate != null)
		{
			return TestsByTag[theme].Where((TestData test) => ProductFilter.ProductFilterPredicate(test.dlc) && test.AnyWordStartByPartOfWord(partsOfWord)).ToList();
		}
		return TestsByTag[theme].Where((TestData test) => test.AnyWordStartByPartOfWord(partsOfWord)).ToList();
	}

	/// <summary>
	/// Same as FilterByWords but limited to AvailableTests, without the product filter.
	/// </summary>
	public async UniTask<List<TestData>> FilterByWordsInAvailable(List<string> partsOfWord)
	{
		List<TestData> testsList = await FilterByPartOfWordInAvailable(partsOfWord);
		testsList.AddRange(AvailableTestsByThemeInWords(partsOfWord));
		return testsList.Distinct().ToList();
	}

	public async UniTask<List<TestData>> FilterByPartOfWordInAvailable(List<string> partsOfWord)
	{
		List<TestData> testsList = new List<TestData>();
		await UniTask.Run(delegate
		{
			testsList = AvailableTests.Values.Where((TestData test) => test.AnyWordStartByPartOfWord(partsOfWord)).ToList();
		});
		return testsList;
	}

	public List<TestData> AvailableTestsByThemeInWords(List<string> partsOfWord)
	{
		List<TestData> tests = new List<TestData>();
		foreach (string partOfWord in from part in partsOfWord
			where !string.IsNullOrEmpty(part) && part.Length > 3
			select part)
		{
			foreach (KeyValuePair<string, string> item in from deck in TagRepository.Instance.FilteredDeckSounds
				where TestsByTag.ContainsKey(deck.Key) && LanguageControl.languagecontrol.GetbyIndex(deck.Value).StartsWith(partOfWord, StringComparison.OrdinalIgnoreCase)
				select deck)
			{
				tests.AddRange(from test in TestsByTag[item.Key]
					where AvailableTests.ContainsKey(test._id)
					select test);
				break;
			}
		}
		return tests.Distinct().ToList();
	}

	public override string Path => _externalPath;

	/// <summary>
	/// Null or empty JSON keeps the catalogue that is already in memory.
	/// </summary>
	public override void Parse(string json)
	{
		if (!string.IsNullOrEmpty(json))
		{
			base.Parse(json);
			_tests = JsonUtility.FromJson<TestsObject>(json);
		}
	}

	public override TextAsset TextAsset => _textAsset;

	public override void SetJson()
	{
		_json = JsonUtility.ToJson(_tests);
	}

	public override MongoDbData PersistentData => _tests;

	public override string Url => BASE_URL;

	/// <summary>
	/// Gives one key for each non-empty image of each test, carrying that test's version; an image
	/// shared by two tests yields two keys.
	/// </summary>
	public List<MongoDbData> GetResourceKeys()
	{
		List<MongoDbData> resourceKeys = new List<MongoDbData>();
		foreach (TestData test in _tests.items)
		{
			resourceKeys.AddRange(from testImage in test.Images
				where !string.IsNullOrEmpty(testImage)
				select new MongoDbData
				{
					_id = testImage,
					version = test.version
				});
		}
		return resourceKeys;
	}

	/// <summary>
	/// Sends one GET per logged-in product, each to Url plus the product name, and merges the
	/// answers with Union. A shared counter counts down as requests finish, whether they succeed or
	/// fail, and the merged result is parsed, saved and passed on only when the last one finishes.
	/// With no products, no request is sent and nothing is updated.
	/// </summary>
	public override void DownLoad()
	{
		PreventLongDownLoad();
		string[] products = AuthorizationController.Instance.AllLoggedInProducts.ToArray();
		TestsObject tests = new TestsObject
		{
			items = new List<TestData>()
		};
		int callbackCounter = products.Length;
		for (int i = 0; i < products.Length; i++)
		{
			Statistics.statistics.SendInThreadPoolWithCustomParsing(new ApiCall<BaseResponse<TestsObject>>(Url + products[i], HttpMethod.GET, delegate(BaseResponse<TestsObject> json)
			{
				tests.items = tests.items.Union(json.data.items).ToList();
				callbackCounter--;
				if (callbackCounter == 0)
				{
					Parse(JsonUtility.ToJson(tests));
					if (VersionController.Instance.EditorVersion)
					{
						ResetVersion();
					}
					SetUpdated();
					Save();
					AfterDownload();
				}
			}, delegate
			{
				// The last request failed: what the other products answered is still handed on;
				// with nothing answered the local catalogue is kept.
				callbackCounter--;
				if (callbackCounter == 0 && tests.items.Count > 0)
				{
					Parse(JsonUtility.ToJson(tests));
					if (VersionController.Instance.EditorVersion)
					{
						ResetVersion();
					}
					SetUpdated();
					Save();
					AfterDownload();
				}
			}), (string resp) => CheckData(resp) ? BaseResponse<TestsObject>.WrapOk(JsonUtility.FromJson<TestsObject>(resp)) : BaseResponse<TestsObject>.WrapNoOk(null));
		}
	}

	/// <summary>
	/// After a download the picture loader is started, and its reports come back here through the
	/// removal methods.
	/// </summary>
	protected override void AfterDownload()
	{
		PictureRepository.Instance.Proceed();
	}
}
