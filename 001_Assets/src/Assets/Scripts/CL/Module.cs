/*
 * Plain data record that links a module id to its subject id and class ids; the constructor stores
 * the given list itself.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CL
{ 
    public class Module
    {
        //string of module
        public string ModuleID;
        //string of subject
        public string SubjectID;
        public List<string> ClassIDs;

        public Module(string moduleID, string subjectID, List<string> classIDs)
        {
            ModuleID = moduleID;
            SubjectID = subjectID;
            ClassIDs = classIDs;
        }
    }
}
