/*
 * Value record of the settings a lesson is generated from: size bounds, lesson type, required and
 * custom facts, tests, pictures, test types, speech flags and settings elements.
 * EditorLessonBuilder fills it, and ToString prints it for logging.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    /// <summary>
    /// Being a struct, copies hold the same List instances, so changing a list through one copy is
    /// visible through all of them.
    /// </summary>
    public struct DataForGenerateLesson
    {
        public GeneratedTypes GeneratedType;

        /// <summary>
        /// MinSize and MaxSize bound Size; EditorLessonBuilder.Build clamps Size into them.
        /// </summary>
        public int MinSize;
        public int Size;
        public int MaxSize;

        public LessonPlayerController.LessonPlayerType Type;

        public List<string> FactsRequiredID;
        public List<string> TestsRequiredID;

        public bool FactsCustomIncluded;
        public bool TestsCustomIncluded;

        public bool FactsCustomPicturesIncluded;
        public bool TestsCustomPicturesIncluded;

        public List<string> FactsCustomPicturesRequiredID;
        public List<string> TestsCustomPicturesRequiredID;

        public List<TestData.TestTypes> TestTypesRequired;

        public bool LibraryRoboSpeechesIncluded;
        public bool LibraryMicroSpeechesIncluded;

        public bool RoboSpeechesIncluded;
        public bool MicroSpeechesIncluded;

        public List<SettingsElement> RequiredElements;

        /// <summary>
        /// True when any of the four speech flags is set.
        /// </summary>
        public bool HasSpeech
        {
            get { return LibraryRoboSpeechesIncluded || LibraryMicroSpeechesIncluded || RoboSpeechesIncluded || MicroSpeechesIncluded; }
        }

        /// <summary>
        /// Builds a multi-line summary joined with Environment.NewLine; every list field must be
        /// non-null.
        /// </summary>
        public override string ToString()
        {
            var delimiter = Environment.NewLine;

            // Each list is joined with ", " through Aggregate only when non-empty, since Aggregate
            // without a seed throws on an empty sequence. Empty lists print "empty", while an
            // empty test-type list omits its line entirely. RequiredElements is written as
            // Json.NET output.
            var text = string.Format("Generated Type: {0}, Lesson Type: {1}, Size: {2}{3}", GeneratedType, Type, Size, delimiter) +
                "Requireds facts: " + (FactsRequiredID.Count() > 0 ? FactsRequiredID.Aggregate((sequence, next) => sequence + ", " + next) : "empty") + delimiter +
                "Requireds tests: " + (TestsRequiredID.Count() > 0 ? TestsRequiredID.Aggregate((sequence, next) => sequence + ", " + next) : "empty") + delimiter +
                string.Format("Include custom facts: {0}{1}Include custom tests: {2}{3}", FactsCustomIncluded, delimiter, TestsCustomIncluded, delimiter) +
                string.Format("Include custom pictures for facts: {0}, required pictures: ", FactsCustomPicturesIncluded) +
                (FactsCustomPicturesRequiredID.Count() > 0 ? FactsCustomPicturesRequiredID.Aggregate((sequence, next) => sequence + ", " + next) : "empty") + delimiter +
                string.Format("Include custom pictures for tests: {0}, required pictures: ", TestsCustomPicturesIncluded) +
                (TestsCustomPicturesRequiredID.Count() > 0 ? TestsCustomPicturesRequiredID.Aggregate((sequence, next) => sequence + ", " + next) : "empty") +
                (TestTypesRequired.Count > 0 ? delimiter + "Required test types: " + TestTypesRequired.Select(type => type.ToString()).Aggregate((sequence, next) => sequence + ", " + next) : string.Empty) +
                string.Format("{0}Include custom speeches generated micro:{1}, generated robo: {2} and from Library robo: {3}, micro: {4}", delimiter, MicroSpeechesIncluded, RoboSpeechesIncluded, LibraryRoboSpeechesIncluded, LibraryMicroSpeechesIncluded) +
                delimiter + "Required Elements: " + JsonConvert.SerializeObject(RequiredElements);

            return text;
        }
    }
}
