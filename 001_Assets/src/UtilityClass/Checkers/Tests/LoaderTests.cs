/*
 * Points the shared content loader at the tests endpoint and parses each body with Unity's
 * JsonUtility, returning the TestsObject items as a success.
 */
using System.Linq;
using UnityEngine;

namespace UtilityClass.Checkers.Tests
{
public class LoaderTests : LoaderContent<TestData>
{
	protected const string TEST_URL = "/game/course/knowledge/tests/object/";

	protected override string URL => TEST_URL;

	protected override BaseResponse<TestData[]> ParseJson(string json)
	{
		return BaseResponse<TestData[]>.WrapOk(JsonUtility.FromJson<TestsObject>(json).items.ToArray());
	}
}
}
