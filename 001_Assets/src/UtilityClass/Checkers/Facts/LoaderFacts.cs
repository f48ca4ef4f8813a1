/*
 * Points the shared content loader at the facts endpoint and turns each response body into the
 * items of a FactsObject, wrapped as a success response.
 */
using System.Linq;
using UnityEngine;



namespace UtilityClass.Checkers.Facts
{
    public class LoaderFacts : LoaderContent<Fact>
    {
		private const string FACT_URL = "/game/course/knowledge/facts/object/";

		protected override string URL => FACT_URL;

		protected override BaseResponse<Fact[]> ParseJson(string json)
		{
			return BaseResponse<Fact[]>.WrapOk(Newtonsoft.Json.JsonConvert.DeserializeObject<FactsObject>(json).items.ToArray());
		}
	}
}
