/*
 * Builds the study filter lists from four tag groups fetched by id from TagRepository: subjects,
 * classes, modules and topics. Each tag becomes a StudyTagData holding its id, a display text
 * looked up through LanguageControl by that id, and its filter kind. Module and topic tags are
 * colon-separated strings, so they are also split into Module and Topic records that link them to
 * subjects, classes and modules. One scene instance is exposed through Instance, which Awake sets.
 */
using CL.UI.Filters;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class StudyTagsHolder : MonoBehaviour
    {
        public static StudyTagsHolder Instance { get; private set; }

        private const string SUBJECTS_TAG = "study_tag_subjects";
        private const string CLASSES_TAG = "study_tag_classes";
        private const string MODULES_TAG = "study_tag_modules";

        /// <summary>
        /// индекс того куда перекладывается айди модуля при разбивка тега по ":"
        /// </summary>
        private const int INDEX_OF_MODULE_ID = 0;
        private const int INDEX_OF_SUBJECT_ID = 1;
        private const int INDEX_OF_CLASS_ID = 2;

        /// <summary>
        /// Topic tags split into two colon parts, the topic id and then the owning module id; for
        /// example, "t5:m1" gives Topic("t5", "m1").
        /// </summary>
        private const string TOPICS_TAG = "study_tag_topics";
        private const int INDEX_OF_TOPIC_ID = 0;
        private const int INDEX_OF_MODULE_ID_FOR_TOPIC = 1;

        /// <summary>
        /// The latest instance wins: if one already exists, its GameObject is destroyed and an
        /// error is logged before this one replaces it.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                return;
            }
            Destroy(Instance.gameObject);
            Debug.LogError("Second Instance of StudyTagsHolder");
            Instance = this;
        }

        /// <summary>
        /// Parsing goes by enum member name and is case-sensitive, so an unknown or null tag leaves
        /// filter at the enum's default value instead of failing.
        /// </summary>
        public StudyTagsFilters GetTypeOfFilterByTag(string filterTag)
        {
            Enum.TryParse<StudyTagsFilters>(filterTag, out var filter);
            return filter;
        }

        /// <summary>
        /// The result is ordered subjects, classes, modules, topics; only the tag lists from the
        /// module and topic methods are kept, and their decomposed records are dropped.
        /// </summary>
        public List<StudyTagData> GetAllFiltersListOfTags()
        {
            var listOfAllTags = new List<StudyTagData>();

            listOfAllTags.AddRange(GetListOfSubjectTags());
            listOfAllTags.AddRange(GetListOfClassesTags());
            listOfAllTags.AddRange(GetListsOfModuleTagsAndDecomposedModules().Item1);
            listOfAllTags.AddRange(GetListsOfTopicTagsAndDecomposedTopics().Item1);

            return listOfAllTags;
        }

        public List<StudyTagData> GetListOfSubjectTags()
        {
            var listOfSubjectTags = new List<StudyTagData>();

            foreach (var subject in TagRepository.Instance.TagById(SUBJECTS_TAG).tags)
            {
                listOfSubjectTags.Add(new StudyTagData(subject, LanguageControl.languagecontrol.GetbyIndex(subject), StudyTagsFilters.Subject));
            }
            return listOfSubjectTags;
        }

        public List<StudyTagData> GetListOfClassesTags()
        {
            var listOfClassTags = new List<StudyTagData>();

            foreach (var studyClass in TagRepository.Instance.TagById(CLASSES_TAG).tags)
            {
                listOfClassTags.Add(new StudyTagData(studyClass, LanguageControl.languagecontrol.GetbyIndex(studyClass), StudyTagsFilters.Class));
            }
            return listOfClassTags;
        }

        public (List<StudyTagData>, List<Module>) GetListsOfModuleTagsAndDecomposedModules()
        {
            var listOfModuleTags = new List<StudyTagData>();
            var listOfModules = new List<Module>();

            foreach (var module in TagRepository.Instance.TagById(MODULES_TAG).tags)
            {
                // For example, "m1:s2:c1,c2" yields tag id "m1" and Module("m1", "s2", ["c1",
                // "c2"]); a tag with fewer than three colon parts throws IndexOutOfRangeException.
                var moduleParse = module.Split(':');
                // label разбивается через ":", 0 индекс - это id модуля, 1 - id предмета, 2 - id класса
                listOfModuleTags.Add(new StudyTagData(moduleParse[INDEX_OF_MODULE_ID], LanguageControl.languagecontrol.GetbyIndex(moduleParse[INDEX_OF_MODULE_ID]), StudyTagsFilters.Module));
                // A class field with no commas still yields a one-element list.
                var listOfClassIDs = new List<string>();

                // 2 - id класса
                foreach (var classID in moduleParse[INDEX_OF_CLASS_ID].Split(','))
                {
                    listOfClassIDs.Add(classID);
                }

                listOfModules.Add(new Module(moduleParse[INDEX_OF_MODULE_ID], moduleParse[INDEX_OF_SUBJECT_ID], listOfClassIDs));
            }

            return (listOfModuleTags, listOfModules);
        }

        public (List<StudyTagData>, List<Topic>) GetListsOfTopicTagsAndDecomposedTopics()
        {
            List<StudyTagData> listOfTopicTags = new List<StudyTagData>();
            List<Topic> listOfTopics = new List<Topic>();

            foreach (var topic in TagRepository.Instance.TagById(TOPICS_TAG).tags)
            {
                // A topic tag with fewer than two colon parts throws IndexOutOfRangeException when
                // the module id is read.
                var topicParse = topic.Split(':');
                listOfTopicTags.Add(new StudyTagData(topicParse[INDEX_OF_TOPIC_ID], LanguageControl.languagecontrol.GetbyIndex(topicParse[INDEX_OF_TOPIC_ID]), StudyTagsFilters.Topic));
                listOfTopics.Add(new Topic(topicParse[INDEX_OF_TOPIC_ID], topicParse[INDEX_OF_MODULE_ID_FOR_TOPIC]));
            }

            return (listOfTopicTags, listOfTopics);
        }
    }

    public class Topic
    {
        public string TopicID;
        public string ModuleID;

        public Topic(string topicID, string moduleID)
        {
            TopicID = topicID;
            ModuleID = moduleID;
        }
    }
}
