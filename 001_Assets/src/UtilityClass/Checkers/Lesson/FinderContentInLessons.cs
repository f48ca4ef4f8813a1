/*
 * For each given content ID, lists the lessons that contain an object whose _id matches it. Find
 * tests every lesson against every ID and keeps one Result per matched ID, in order of first
 * match. IDs found in no lesson are left out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UtilityClass.Checkers.Lesson
{
	public class FinderContentInLessons
	{
		public Result[] Find(IEnumerable<LessonResponseData> lessons, ICollection<string> contents)
		{
			List<Result> result = new List<Result>();

			foreach (var lesson in lessons)
				foreach (string content in contents)
				{
					if (IsLessonHasData(lesson, content))
					{
						int index = result.FindIndex((element) => element.DataID == content);

						// The indexer returns a copy of the struct, but the copy shares the same
						// LessonIDs list, so the added ID is kept.
						if (index >= 0)
							result[index].AddLesson(lesson.id.ToString());
						else
							result.Add(new Result(content, new List<string>() { lesson.id.ToString() }));
					}
				}

			return result.ToArray();
		}

		private bool IsLessonHasData(LessonResponseData lesson, string data) =>
			lesson.content.ObjectsInLesson.Any((element) => data == element._id);

		public struct Result
		{
			public readonly string DataID;
			public readonly List<string> LessonIDs;

			public Result(string dataID, List<string> lessons)
			{
				DataID = dataID;
				LessonIDs = lessons;
			}

			public void AddLesson(string id)
			{
				LessonIDs.Add(id);
			}

			public override string ToString()
			{
				// The list always starts with one ID, so Aggregate has input; each ID after the
				// first goes on its own indented line.
				string lessonsID = LessonIDs.Aggregate((x, y) => $"{x}{System.Environment.NewLine}	Lesson ID: {y}");
				return $"Data ID: {DataID}{System.Environment.NewLine}	Lesson ID: {lessonsID}";
			}
		}
	}
}
