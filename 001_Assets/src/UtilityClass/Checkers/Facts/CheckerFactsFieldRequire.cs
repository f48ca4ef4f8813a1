/*
 * Supplies fact-specific settings to the shared require-field checker: output file name and
 * description, each fact's type parsed from its type string, and its require value.
 */
using System;
using UnityEngine;

namespace UtilityClass.Checkers.Facts
{
	public class CheckerFactsFieldRequire : CheckerFieldRequire<Fact, LoaderFacts>
	{
		protected override string FileName => "Поле require в фактах.txt";

		protected override string FileDescription => "Использование поле require в фактах";

		protected override string GetContentType(Fact data) => Enum.Parse<Fact.FactType>(data.type).ToString();

		protected override string GetRequire(Fact data) => data.require;
	}
}
