/*
 * Reads module entries of the form module:subject:classes, with class ids separated by commas,
 * into tags and into a private list kept for filtering. GetFilteredListOfTags keeps modules that
 * match the given subject and class, where an empty string means no restriction, and returns them
 * as tags in repository order. Filtering sees only modules added by BuildListOfTags, so that must
 * run first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;

namespace CL.UI.Filters
{
	public class ModuleFilter : LaboratoryFilter
    {
        const string MODULES_TAG = "study_tag_modules";
        const string LABEL = "fact_label_260";

        private class Module
        {
            public string ModuleID;
            public string SubjectID;
            public List<string> ClassIDs;

            public Module(string moduleID, string subjectID, List<string> classIDs)
            {
                ModuleID = moduleID;
                SubjectID = subjectID;
                ClassIDs = classIDs;
            }
        }

        /// <summary>
        /// Filled by BuildListOfTags and not cleared there, so each call appends its entries again.
        /// </summary>
        private List<Module> decomposedListOfModules = new List<Module> ();

        const int INDEX_OF_MODULE_ID = 0;
        const int INDEX_OF_SUBJECT_ID = 1;
        const int INDEX_OF_CLASS_ID = 2;

        public List<StudyTagData> GetFilteredListOfTags(string subjectID, string classID)
        {
            var modulesWithSubject =
                decomposedListOfModules
                .Where(m => subjectID == string.Empty || m.SubjectID == subjectID)
                .Where(m => classID == string.Empty || m.ClassIDs.Contains(classID));

            var modulesWithClass =
                modulesWithSubject
                .Where(m => classID == string.Empty || m.ClassIDs.Contains(classID));

            var filteredModules =
                modulesWithClass

                .Select(m => new StudyTagData(
                    m.ModuleID,
                    LanguageControl.languagecontrol.GetbyIndex(m.ModuleID),
                    GetTypeOfHolder()))

                .ToList();

            SetOpenedStateToStudyTagIfNecessary();

            return filteredModules;
        }

        protected override List<StudyTagData> BuildListOfTags()
        {
            List<StudyTagData> modules = new List<StudyTagData>();
            foreach (string unZippedModule in TagRepository.Instance.TagById(MODULES_TAG).tags)
            {
                // Needs at least three colon-separated parts; e.g. m1:s2:c1,c3 gives module m1,
                // subject s2 and classes c1 and c3.
                string[] moduleInfo = unZippedModule.Split(':');

                modules.Add(
                    new StudyTagData(
                        moduleInfo[INDEX_OF_MODULE_ID],
                        LanguageControl.languagecontrol.GetbyIndex(
                            moduleInfo[INDEX_OF_MODULE_ID]),
                        GetTypeOfHolder()));

                List<string> classIds = new List<string>();
                // Class ids are stored as split, with no trimming and no removal of empty parts.
                foreach (string classId in moduleInfo[INDEX_OF_CLASS_ID].Split(','))
                {
                    classIds.Add(classId);
                }

                decomposedListOfModules.Add(
                    new Module(
                        moduleInfo[INDEX_OF_MODULE_ID], 
                        moduleInfo[INDEX_OF_SUBJECT_ID],
                        classIds));

            }
            return modules;
        }

        public override string GetFilterTag()
        {
            return MODULES_TAG;
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
