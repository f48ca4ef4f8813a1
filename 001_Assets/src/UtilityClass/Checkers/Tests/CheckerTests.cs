/*
 * On Start, a MonoBehaviour loads tests for the configured products and runs the single check
 * chosen by type once they arrive. One check logs idle speech IDs that have no sound descriptor in
 * the chosen language. Another writes a file of tests whose first idle speech should match Quest,
 * or differ from it for the listed types, and does not. The third writes a file of SpeechTest
 * tests whose correct answer numbers are not all positive.
 */
using System.Linq;
using System.Text;
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UtilityClass.Checkers.Tests
{
public class CheckerTests : MonoBehaviour
{
	[SerializeField] protected CheckerTestsTypes type = CheckerTestsTypes.CorrectSpeechInTaskAndIdle0;
	[SerializeField] protected Language language;
	[SerializeField] protected StatisticsProduct[] products;

	[Header("Configurate for correct speech in task and idle speech 0")]
	[SerializeField] private TestData.TestTypes[] testsWithDifferentIDBetweenIdle0AndTask;

	private AudioDescriptors soundRepository;
	private TestData[] tests;

	private void Start()
	{
		Initialize();
	}

	private void Initialize()
	{
		new LoaderTests().GetContent(HandleGetTests, products);
		soundRepository = SoundResourceLoader.Instance.SoundDescriptors;
	}

	private void HandleGetTests(IEnumerable<TestData> tests)
	{
		this.tests = tests.ToArray();
		StartCheckerType();
	}

	private void StartCheckerType()
	{
		switch (type)
		{
			case CheckerTestsTypes.CorrectIdleSpeech:
				CheckCorrectIdleSpeech();
				break;
			case CheckerTestsTypes.CorrectSpeechInTaskAndIdle0:
				CheckSpeechInTaskAndIdle0();
				break;
			case CheckerTestsTypes.FieldAnswerSpeechTest:
				CheckAnswerFieldSpeechTest();
				break;
			default:
				// This runs inside the load callback, so an unlisted type throws there once tests
				// arrive.
				throw new NotSupportedException($"{nameof(CheckerTests)} in method {nameof(StartCheckerType)} not supported {type} from {nameof(CheckerTestsTypes)}");
		}
	}

	private void CheckCorrectIdleSpeech()
	{
		string result = "";
		// The longest ID sets the padding; IDs "T1" and "T100" give 4, so "T1" prints as "T1  "
		// and the columns line up.
		int idLengthMax = CalculateTestIDLengthMax(tests);

		foreach (TestData test in tests)
			result += GetWrongIdleSpeeches(test, idLengthMax);

		// An empty result means no missing speech was found.
		result = String.IsNullOrEmpty(result) ? "All tests have correct speeches" : "Tests have problems:\n" + result;
		result.LogWithAllocation();
	}

	private string GetWrongIdleSpeeches(TestData test, int rightPadding)
	{
		string results = "";

		foreach (string id in test.Idle)
		{
			if (soundRepository.FindLanguageDescriptor(id, language) == null)
				results += $"Test ID: {test.GetId().PadRight(rightPadding)}" + $"has speech id, but this speech: {id} not exists\n";
		}

		return results;
	}

	private void CheckSpeechInTaskAndIdle0()
	{
		// The report goes to persistentDataPath and replaces any earlier file with the same name.
		string fullPath = Path.Combine(Application.persistentDataPath, "Неправильное заполнение полей Task и Idle speech 0.txt");
		StringBuilder outputStringBuilder = new StringBuilder("Неправильное заполнение полей Task и Idle speech 0");
		outputStringBuilder.AppendLine("");
		int idLengthMax = CalculateTestIDLengthMax(tests);

		foreach (TestData test in tests)
		{
			if (!IsCorrectFillingTaskAndIdle0(test))
				outputStringBuilder.AppendLine($"Test ID: {test.GetId().PadRight(idLengthMax)} | type: {test.TestType,-30}");
		}

		$"Check Speech In Task And Idle0 is done. Results on {fullPath}".LogWithAllocation();
		File.WriteAllText(fullPath, outputStringBuilder.ToString());
	}

	private bool IsCorrectFillingTaskAndIdle0(TestData data)
	{
		// For listed test types, the first idle speech must differ from Quest; for every other
		// type it must equal Quest.
		if (testsWithDifferentIDBetweenIdle0AndTask.Any((testType) => testType == data.TestType))
			return data.Idle.First() != data.Quest;

		return data.Idle.First() == data.Quest;
	}

	private void CheckAnswerFieldSpeechTest()
	{
		string fullPath = Path.Combine(Application.persistentDataPath, $"SpeechTest проверка поля правильного ответа.txt");
		StringBuilder outputStringBuilder = new StringBuilder("Неправильное заполнение поля ответа для SpeechTest");
		outputStringBuilder.AppendLine("");

		var filteredTests = tests.Where((test) => test.TestType == TestData.TestTypes.SpeechTest);
		// Max throws on an empty sequence, so padding falls back to 0 when there are no SpeechTest
		// tests.
		int idLengthMax = filteredTests.Any() ? CalculateTestIDLengthMax(filteredTests) : 0;

		foreach (TestData test in filteredTests)
		{
			if (!IsCorrectAnswerField(test))
				outputStringBuilder.AppendLine($"Test ID: {test.GetId().PadRight(idLengthMax)} | Answer field: {test.CorrectImages.Select((x) => x.ToString()).Aggregate((x, y) => $"{x}, {y}")}");
		}

		$"Check Answer Field SpeechTest is done. Results on {fullPath}".LogWithAllocation();
		File.WriteAllText(fullPath, outputStringBuilder.ToString());
	}

	/// <summary>
	/// All returns true for an empty list, so a SpeechTest with no correct images counts as
	/// correct.
	/// </summary>
	private bool IsCorrectAnswerField(TestData test) => test.CorrectImages.All((number) => number > 0);

	private int CalculateTestIDLengthMax(IEnumerable<TestData> tests) => tests.Select((test) => test.GetId().Length).Max();
}
}
