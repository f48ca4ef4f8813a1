/*
 * Scans the FactRequest and TestRequest objects of each lesson for two image problems and gathers
 * them into a Result. Check resets the shared result field, then counts each lesson and runs both
 * tests on it. Each failed test adds a defect and merges its text into that lesson's single entry,
 * keyed by ID. One test flags custom image names whose last path segment holds characters other
 * than letters, digits, underscore, hyphen or dot. The other flags images listed only under
 * images, not customImages, whose names would pass that rule.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UtilityClass.Checkers.Lesson
{
	public class CheckerCorrectFormatLessonContent
	{
		private const string FACT_REQUEST = "FactRequest";
		private const string TEST_REQUEST = "TestRequest";

		private Result result;

		private Result Check(IEnumerable<LessonResponseData> data)
		{
			// Replaced with a fresh value so counts and defects from an earlier call do not carry
			// over.
			result = Result.GetDeafult;
			foreach (var lesson in data)
				UpdateResultAfterCheck(lesson);

			return result;
		}

		private void UpdateResultAfterCheck(LessonResponseData data)
		{
			// TotalChecked counts lessons, while TotalDefects counts failed tests, so a lesson
			// failing both tests adds two defects but still only one entry.
			result.TotalChecked++;

			if (!IsCorrectFilesName(data.content, out string description))
				AddDefectedLesson(data, description);

			if (!IsCorrectFilledCustomImages(data.content, out description))
				AddDefectedLesson(data, description);
		}

		private void AddDefectedLesson(LessonResponseData data, string description)
		{
			string ID = data.id.ToString();
			string school = data.school;
			string author = data.author;
			string origin = data.origin;
			result.TotalDefects++;

			// The entry is removed and re-added, not edited in place. Equality compares the full
			// ToString text, so an entry must not change while it is in the set. Example: "Has
			// wrong names…" then "Has missed custom image…" become one description joined by a
			// newline.
			if (result.LesseonDefecteds.Any((lesson) => lesson.ID == ID))
			{
				LesseonDefected defected = result.LesseonDefecteds.First((lesson) => lesson.ID == ID);
				string newDescription = $"{defected.Description}{Environment.NewLine}{description}";
				result.LesseonDefecteds.Remove(defected);
				result.LesseonDefecteds.Add(new LesseonDefected(ID, school, author, origin, newDescription));
			}
			else
				result.LesseonDefecteds.Add(new LesseonDefected(ID, school, author, origin, description));
		}

		private bool IsCorrectFilesName(CardsAppLessonData data, out string description)
		{
			HashSet<string> imagesInLesson = GetCustomImagesFromRequest(data);
			description = "Correct";

			if (imagesInLesson.Count == 0)
				return true;

			HashSet<string> withWrongName = new HashSet<string>();

			foreach (string image in imagesInLesson)
				if (!IsCorrectNameForCustomFiles(image))
					withWrongName.Add(image);

			if (withWrongName.Count == 0)
				return true;

			// Count is above zero here, so Aggregate has input; names {"a b.png","x#.jpg"} give
			// "Has wrong names in custom files: a b.png, x#.jpg".
			description = $"Has wrong names in custom files: {withWrongName.Aggregate((x, y) => $"{x}, {y}")}";
			return false;
		}

		private bool IsCorrectNameForCustomFiles(string file)
		{

			// With no slash, LastIndexOf gives -1, so +1 gives 0 and the whole string is checked;
			// "img/cat 1.png" checks "cat 1.png" and fails on the space.
			char[] fileNameChars = file.Substring(file.LastIndexOf('/') + 1).ToCharArray();
			char[] correctChars = new char[] { '_', '-', '.' };
			bool everyCharIsCorrect = fileNameChars.All((chr) => correctChars.Contains(chr) || char.IsNumber(chr) || char.IsLetter(chr));

			return everyCharIsCorrect;
		}

		private bool IsCorrectFilledCustomImages(CardsAppLessonData data, out string description)
		{
			HashSet<string> customImages = GetCustomImagesFromRequest(data);
			// Plain images are the ones also listed as custom images are removed; only these
			// remaining ones are tested.
			string[] defaultImages = GetImagesFromRequest(data).Except(customImages).ToArray();

			description = "Correct";

			if (!defaultImages.Any())
				return true;

			HashSet<string> customShouldBeImages = new HashSet<string>();

			// A plain image whose name would be valid for a custom file is reported as one that
			// should have been listed as custom.
			foreach (string image in defaultImages)
				if (IsCorrectNameForCustomFiles(image))
					customShouldBeImages.Add(image);

			if (customShouldBeImages.Count == 0)
				return true;

			description = $"Has missed custom image: {customShouldBeImages.Aggregate((x, y) => $"{x}, {y}")}";
			return false;
		}

		private HashSet<string> GetCustomImagesFromRequest(CardsAppLessonData data)
		{
			HashSet<string> imagesInLesson = new HashSet<string>();
			// The null-conditional Count > 0 skips objects with a null or empty list; the HashSet
			// merges names repeated across objects.
			var picturesData = data.ObjectsInLesson.Where((objectInLesson) => objectInLesson.type == FACT_REQUEST || objectInLesson.type == TEST_REQUEST).
				Where((objectInLesson) => objectInLesson.customImages?.Count > 0);

			foreach (var pictureData in picturesData)
				pictureData.customImages.ForEach((image) => { imagesInLesson.Add(image); });

			return imagesInLesson;
		}

		private HashSet<string> GetImagesFromRequest(CardsAppLessonData data)
		{
			HashSet<string> imagesInLesson = new HashSet<string>();
			var picturesData = data.ObjectsInLesson.Where((objectInLesson) => objectInLesson.type == FACT_REQUEST || objectInLesson.type == TEST_REQUEST).
				Where((objectInLesson) => objectInLesson.images?.Count > 0);

			foreach (var pictureData in picturesData)
				pictureData.images.ForEach((image) => { imagesInLesson.Add(image); });

			return imagesInLesson;
		}
	}

	/// <summary>
	/// Copies of this struct share one LesseonDefecteds set, since the set is a reference.
	/// </summary>
	public struct Result
	{
		public int TotalChecked { get; set; }
		public int TotalDefects { get; set; }
		public HashSet<LesseonDefected> LesseonDefecteds { get; set; }

		public static Result GetDeafult => new Result()
		{
			TotalChecked = 0,
			TotalDefects = 0,
			LesseonDefecteds = new HashSet<LesseonDefected>()
		};

		public override string ToString()
		{
			string resultString = $"Total lesson checked: {TotalChecked}{Environment.NewLine}Total defects: {TotalDefects}{Environment.NewLine}{Environment.NewLine}";
			// The Count check keeps Aggregate from running on an empty set; entries are separated
			// by a blank line.
			string lessonResultString = LesseonDefecteds.Count == 0 ? "No defects found" : LesseonDefecteds
				.Select((lesson) => $"{lesson}").Aggregate((x, y) => $"{x}{Environment.NewLine}{Environment.NewLine}{y}");

			return resultString + lessonResultString;
		}
	}

	public struct LesseonDefected
	{
		public string ID { get; set; }
		public string School { get; set; }
		public string Author { get; set; }
		public string Origin { get; set; }
		public string Description { get; set; }

		public LesseonDefected(string ID, string school, string author, string origin, string description)
		{
			this.ID = ID;
			Author = author;
			School = school;
			Origin = origin;
			Description = description;
		}

		/// <summary>
		/// The hash uses only the ID, but Equals compares the whole text. Two entries with the same
		/// ID and different descriptions are distinct in a set, so AddDefectedLesson looks entries
		/// up by ID itself.
		/// </summary>
		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			return ToString() == obj.ToString();
		}

		public override string ToString() => $"ID: {ID}\tSchool: {School}\tAuthor: {Author}\tOrigin: {Origin}{Environment.NewLine}" + $"Defects: {Description}";
	}
}
