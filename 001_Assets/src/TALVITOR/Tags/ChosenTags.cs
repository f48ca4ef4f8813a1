/*
 * Holds the selected subject, class, module and topic IDs; each one starts as an empty string.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace TALVITOR.Tags
{
    public class ChosenTags
    {
        public string SubjectID { get; set; } = "";
        public string ClassID { get; set; } = "";
        public string ModuleID { get; set; } = "";
        public string TopicID { get; set; } = "";
    }
}
