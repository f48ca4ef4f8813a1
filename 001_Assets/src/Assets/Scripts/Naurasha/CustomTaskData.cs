/*
 * Serializable wrapper that pairs a TaskData with a location, status, language and published flag
 * for user-made tasks. Instances come from JSON through the annotated constructor, from GetEmpty
 * as a draft, or as copies. SetBreakerOfType then rebuilds the breaker list from the task type
 * string. Equality and hashing rest only on the task id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Naurasha
{
    [Serializable]
    public class CustomTaskData
    {
        public const string STATUS_READY = "ready";
        public const string STATUS_DRAFT = "draft";
        public const string STATUS_PUBLIC = "public";
    
        /// <summary>
        /// Every empty task gets this same id, so two unsaved empty tasks compare equal.
        /// </summary>
        public const string BASE_ID = "custom_";
        public const string FILTER_TYPE = "custom";
    
        public TaskData taskData;

        public string location;
        public string status;
        public Language _language;
        public bool isPublished;

        [JsonConstructor]
        public CustomTaskData(string location, string status, TaskData taskData, Language language, bool isPublished)
        {
            this.location = location;
            this.status = status;
            this.taskData = taskData;
            _language = language;
            this.isPublished = isPublished;
        }
        
        public CustomTaskData(CustomTaskData customTaskData)
        {
            location = customTaskData.location;
            status = customTaskData.status;
            // A new TaskData is built through its copy constructor instead of sharing the source's
            // reference.
            taskData = new TaskData(customTaskData.taskData);
            _language = customTaskData._language;
            isPublished = customTaskData.isPublished;
        }

        public static CustomTaskData GetEmpty() =>
            new CustomTaskData("", STATUS_DRAFT,
                new TaskData(BASE_ID, "", new string[0], FILTER_TYPE, new List<double>(), new List<TaskBreakerData>()),
                SettingsController.GameSettings != null ? SettingsController.GameSettings._language : Language.Russian, false);
        
        public void SetBreakerOfType()
        {
            // The list is replaced first. Info, speech, outro, check-mode and pH info types
            // therefore keep an empty list, and an unknown type throws with the list already
            // emptied.
            taskData.breakers = new List<TaskBreakerData>();
            
            if (taskData.type == nameof(InfoTask) || 
                taskData.type == "IntroSpeech" ||
                taskData.type == "OutroMode" ||
                
                taskData.type == "CheckMode" ||
            
                taskData.type == nameof(PhInfoTask))
                return;
            
            // Empty case labels fall through: types from MeasureTask to PumpUpTask get one default
            // breaker for the location, and types from AbsRightOrWrongCompareOrFailTask to
            // ObjectCompareTask get two.
            switch (taskData.type)
            {
                // OneMeasure tasks
                case nameof(MeasureTask):
                case nameof(RightOrWrongTask):
                case nameof(AbsMeasureTask):
                case nameof(AbsRightOrWrongTask):
                case "FreeMode":
                    
                // MeasurePack
                case nameof(LowMeasureTask):
                case nameof(HighMeasureTask):
                case nameof(MeasureAndDetectZeroTask):

                // MeasurePack
                case nameof(FreeModeBorders):
                case nameof(FreeModePolarity):
                case nameof(FreeModeStrikeDetect):
                case nameof(FreeModeZeroDetect):
                    
                // Other
                case nameof(SoundTask):
                case nameof(UndemandingMeasureTask):
                case nameof(PumpUpTask):
                    taskData.breakers.Add(TaskBreakerData.GetDefault(location));
                    break;
                
                // TwoMeasure tasks
                case nameof(AbsRightOrWrongCompareOrFailTask):
                case nameof(AbsRightOrWrongFailOrCompareTask):
                case nameof(RightOrWrongCompareOrFailTask):
                case nameof(RightOrWrongFailOrCompareTask):
                case nameof(RightOrWrongCompareTask):
                case nameof(MagnetPolesCompareTask):
                case nameof(AtmospherePreasureTask):
                case nameof(CompetitionTask):
                
                // Other
                case nameof(UndemandingCompareTask):
                case nameof(DoubleFailCompareTask):    
                case nameof(ObjectCompareTask):
                    taskData.breakers.Add(TaskBreakerData.GetDefault(location));
                    taskData.breakers.Add(TaskBreakerData.GetDefault(location));
                    break;
                    
                default:
                    throw new Exception("Unknown task type!!! " + taskData.type);
            }
        }
    
        public override bool Equals(object obj)
        {
            if (obj is CustomTaskData customTaskData)
            {
                // Both ids must be non-null; with either one missing the result is false, even
                // when obj is this same instance.
                if (customTaskData.taskData?._id != null && taskData?._id != null)
                    return customTaskData.taskData._id == taskData._id;
            }
            return false;
        }
    
        public override int GetHashCode()
        {
            // Tasks without an id all hash to 0, which stays consistent with Equals.
            if (taskData?._id != null)
                return taskData._id.GetHashCode();
            return 0;
        }
    }
}
