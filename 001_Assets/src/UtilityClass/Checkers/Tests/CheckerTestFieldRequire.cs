/*
 * Supplies test-specific settings to the shared require-field checker: output file name and
 * description, each test's type name, and its Require value.
 */
using UnityEngine;

namespace UtilityClass.Checkers.Tests
{
	public class CheckerTestFieldRequire : CheckerFieldRequire<TestData, LoaderTests>
	{
		protected override string FileName => "Поле require в тестах.txt";

		protected override string FileDescription => "Использование поле require в тестах";

		protected override string GetContentType(TestData data) => data.TestType.ToString();

		protected override string GetRequire(TestData data) => data.Require;
	}
}
