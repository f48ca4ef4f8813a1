using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace UtilityClass.Checkers
{
	/// <summary>
	/// Loads the content of the chosen products and writes to a text file under the persistent data
	/// path which require values each content type uses, and how often.
	/// </summary>
	public abstract class CheckerFieldRequire<TContent, TLoader> : MonoBehaviour
		where TLoader : LoaderContent<TContent>, new()
	{
		[SerializeField] protected StatisticsProduct[] products;

		protected abstract string FileName { get; }

		protected abstract string FileDescription { get; }

		protected abstract string GetContentType(TContent data);

		protected abstract string GetRequire(TContent data);

		private void Start()
		{
			new TLoader().GetContent(WriteReport, products);
		}

		private void WriteReport(IEnumerable<TContent> contents)
		{
			var report = new StringBuilder(FileDescription).AppendLine();
			foreach (var type in contents.GroupBy(GetContentType).OrderBy(group => group.Key))
			{
				report.AppendLine(type.Key);
				foreach (var require in type.GroupBy(content => GetRequire(content) ?? "").OrderBy(group => group.Key))
					report.AppendLine($"\t{(require.Key == "" ? "-" : require.Key)}: {require.Count()}");
			}
			string path = Path.Combine(Application.persistentDataPath, FileName);
			File.WriteAllText(path, report.ToString());
			Debug.Log($"{FileDescription}: {path}");
		}
	}
}
