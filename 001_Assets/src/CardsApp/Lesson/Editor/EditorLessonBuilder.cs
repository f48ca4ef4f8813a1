/*
 * Fluent builder that fills a DataForGenerateLesson step by step; each setter returns the builder
 * so calls chain, and Build finalizes the result. Build raises MinSize to the number of required
 * items, clamps Size into range and removes duplicate test types. Call order matters: RandomSize
 * uses the range set so far, and switching custom pictures off clears any required pictures set
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    // паттерн Builder
    public class EditorLessonBuilder
    {
        private DataForGenerateLesson data;

        /// <summary>
        /// All lists start empty rather than null, so Build's counts and the struct's ToString work
        /// even if no list is ever set.
        /// </summary>
        public EditorLessonBuilder()
        {
            data = new DataForGenerateLesson();

            data.FactsRequiredID = new List<string>();
            data.TestsRequiredID = new List<string>();

            data.TestsCustomPicturesRequiredID = new List<string>();
            data.FactsCustomPicturesRequiredID = new List<string>();

            data.TestTypesRequired = new List<TestData.TestTypes>();

            data.RequiredElements = new List<SettingsElement>();
        }

        /// <summary>
        /// Unity's RangeInt.end is start + length, so a range starting at 3 with length 5 gives
        /// MinSize 3 and MaxSize 8.
        /// </summary>
        public EditorLessonBuilder SizeRange(RangeInt range)
        {
            data.MinSize = range.start;
            data.MaxSize = range.end;
            return this;
        }

        public EditorLessonBuilder RandomSize()
        {
            // The int overload of Random.Range excludes its upper bound, hence the + 1 to make
            // MaxSize reachable; without a prior SizeRange call both bounds are 0 and Size becomes
            // 0.
            data.Size = UnityEngine.Random.Range(data.MinSize, data.MaxSize + 1);
            return this;
        }

        public EditorLessonBuilder Size(int size)
        {
            data.Size = size;
            return this;
        }

        public EditorLessonBuilder ChooseType(LessonPlayerController.LessonPlayerType type)
        {
            data.Type = type;
            return this;
        }

        public EditorLessonBuilder RequiredFacts(params string[] facts)
        {
            // The params array is copied into a fresh list, replacing earlier values rather than
            // adding to them.
            data.FactsRequiredID = new List<string>(facts);
            return this;
        }

        public EditorLessonBuilder RequiredTests(params string[] tests)
        {
            data.TestsRequiredID = new List<string>(tests);
            return this;
        }

        public EditorLessonBuilder IncludeCustomFacts(bool include)
        {
            data.FactsCustomIncluded = include;
            return this;
        }

        public EditorLessonBuilder IncludeCustomTests(bool include)
        {
            data.TestsCustomIncluded = include;
            return this;
        }

        public EditorLessonBuilder IncludeCustomPicturesFacts(bool include)
        {
            data.FactsCustomPicturesIncluded = include;

            // Disabling custom pictures also empties their required list; a later
            // RequiredCustomPicturesFacts call would fill it again.
            if (!include)
            {
                data.FactsCustomPicturesRequiredID.Clear();
            }

            return this;
        }

        public EditorLessonBuilder IncludeCustomPicturesTests(bool include)
        {
            data.TestsCustomPicturesIncluded = include;

            if (!include)
            {
                data.TestsCustomPicturesRequiredID.Clear();
            }

            return this;
        }

        public EditorLessonBuilder RequiredCustomPicturesFacts(params string[] pictures)
        {
            data.FactsCustomPicturesRequiredID = new List<string>(pictures);
            return this;
        }

        public EditorLessonBuilder RequiredCustomPicturesTests(params string[] pictures)
        {
            data.TestsCustomPicturesRequiredID = new List<string>(pictures);
            return this;
        }

        /// <summary>
        /// Appends, so repeated calls can add the same type twice until Build removes duplicates;
        /// RequiredTestTypes replaces the whole list instead.
        /// </summary>
        public EditorLessonBuilder RequiredTestType(TestData.TestTypes type)
        {
            data.TestTypesRequired.Add(type);
            return this;
        }

        public EditorLessonBuilder RequiredTestTypes(params TestData.TestTypes[] types)
        {
            data.TestTypesRequired = new List<TestData.TestTypes>(types);
            return this;
        }

        public EditorLessonBuilder RemoveTestType(TestData.TestTypes type)
        {
            // List.Remove drops only the first matching entry.
            data.TestTypesRequired.Remove(type);
            return this;
        }

        public EditorLessonBuilder IncludeLibraryRoboSpeeches(bool include)
        {
            data.LibraryRoboSpeechesIncluded = include;
            return this;
        }

        public EditorLessonBuilder IncludeLibraryMicroSpeeches(bool include)
        {
            data.LibraryMicroSpeechesIncluded = include;
            return this;
        }

        public EditorLessonBuilder IncludeRoboSpeeches(bool include)
        {
            data.RoboSpeechesIncluded = include;
            return this;
        }

        public EditorLessonBuilder IncludeMicroSpeeches(bool include)
        {
            data.MicroSpeechesIncluded = include;
            return this;
        }

        public EditorLessonBuilder GeneratedType(GeneratedTypes type)
        {
            data.GeneratedType = type;
            return this;
        }

        public EditorLessonBuilder RequiredElements(params SettingsElement[] elements)
        {
            data.RequiredElements = new List<SettingsElement>(elements);
            return this;
        }

        public DataForGenerateLesson Build()
        {
            // Test types are counted before duplicates are removed, so adding one type twice adds
            // 2 here. Example: 2 facts, 1 test, no pictures, 2 test types and elements whose
            // counts total 3 give 8, which lifts a MinSize of 5 to 8.
            var countGeneratedElements = data.FactsRequiredID.Count
                + data.TestsRequiredID.Count
                + data.FactsCustomPicturesRequiredID.Count
                + data.TestTypesRequired.Count
                + data.RequiredElements.Select(element => element.Count).Sum();

            data.MinSize = countGeneratedElements > data.MinSize ? countGeneratedElements : data.MinSize;
            // The size is clamped into the range; if MinSize has risen above MaxSize, Mathf.Max
            // keeps MinSize.
            data.Size = Mathf.Max(Mathf.Clamp(data.Size, data.MinSize, data.MaxSize), data.MinSize);

            // Distinct keeps the first occurrence of each type, in order.
            data.TestTypesRequired = new List<TestData.TestTypes>(data.TestTypesRequired.Distinct());

            // The returned struct is a copy, but its lists are the objects the builder still
            // holds, so builder calls that add to, remove from or clear a list in place also
            // change a value already built.
            return data;
        }
    }
}
