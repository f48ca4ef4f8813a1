/*
 * Serializable record of a user-made task: its TaskData plus location, publication status,
 * language and a published flag. GetEmpty builds a draft with empty lists, and SetBreakerOfType
 * sizes the breaker list from the type name. Identity for Equals and GetHashCode is the TaskData
 * id alone.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CustomTaskData
{
    public const string STATUS_READY = "ready";
    public const string STATUS_DRAFT = "draft";
    public const string STATUS_PUBLIC = "public";

    public const string BASE_ID = "custom_";
    public const string FILTER_TYPE = "custom";

    public TaskData taskData;
    public string location;
    public string status;

    public Language _language;

    public bool isPublished;

    public CustomTaskData() { }

    public CustomTaskData(CustomTaskData customTaskData)
    {
        location = customTaskData.location;
        status = customTaskData.status;
        // TaskData goes through its copy constructor, so the new object does not hold the same
        // taskData reference.
        taskData = new TaskData(customTaskData.taskData);
        _language = customTaskData._language;
        isPublished = customTaskData.isPublished;
    }

    public static CustomTaskData GetEmpty()
    {
        CustomTaskData emtyCustomData;
        emtyCustomData = new CustomTaskData();

        emtyCustomData.location = "";
        emtyCustomData.status = STATUS_DRAFT;

        emtyCustomData.taskData = new TaskData();
        // The id starts as the bare BASE_ID prefix, so all fresh drafts share one id and compare
        // equal until it changes.
        emtyCustomData.taskData._id = CustomTaskData.BASE_ID;
        emtyCustomData.taskData.filterType = FILTER_TYPE;
        emtyCustomData.taskData.speeches = new List<string>();
        emtyCustomData.taskData.measurementBorders = new List<double>();
        emtyCustomData.taskData.breakers = new List<TaskBreakerData>();

        // Falls back to Russian when GameSettings is null.
        emtyCustomData._language = SettingsController.GameSettings != null ? SettingsController.GameSettings._language : Language.Russian;

        emtyCustomData.isPublished = false;

        return emtyCustomData;
    }

    public void SetBreakerOfType()
    {
        // The old list is discarded first, so a type change never keeps earlier breakers, and an
        // unknown type throws after leaving the list empty.
        taskData.breakers = new List<TaskBreakerData>();

        // These five types keep the empty breaker list.
        if (taskData.type == "InfoTask" || taskData.type == "IntroSpeech"|| taskData.type == "OutroMode"
            || taskData.type == "CheckMode" || taskData.type == "PhInfoTask")
        {

        }
        else
        {
            switch (taskData.type)
            {
                case "MeasureTask":
                case "RightOrWrongTask":
                case "AbsMeasureTask":
                case "AbsRightOrWrongTask":
                case "FreeMode":
                case "LowMeasureTask":
                case "HighMeasureTask":
                case "MeasureAndDetectZeroTask":
                case "FreeModeBorders":
                case "FreeModePolarity":
                case "FreeModeStrikeDetect":
                case "FreeModeZeroDetect":
                case "SoundTask":
                case "UndemandingMeasureTask":
                case "PumpUpTask":
                    // One default breaker for single-measurement types, built from the task's
                    // location.
                    taskData.breakers.Add(TaskBreakerData.GetDefault(location));
                    break;

                case "AbsRightOrWrongCompareOrFailTask":
                case "AbsRightOrWrongFailOrCompareTask":
                case "RightOrWrongCompareOrFailTask":
                case "RightOrWrongFailOrCompareTask":
                case "RightOrWrongCompareTask":
                case "MagnetPolesCompareTask":
                case "AtmospherePreasureTask":
                case "CompetitionTask":
                case "UndemandingCompareTask":
                case "DoubleFailCompareTask":
                case "ObjectCompareTask":
                    // These comparison types get two default breakers, one for each measurement
                    // phase.
                    taskData.breakers.Add(TaskBreakerData.GetDefault(location));
                    taskData.breakers.Add(TaskBreakerData.GetDefault(location));
                    break;
                default:
                    throw new Exception("Unknown task type!!! " + taskData.type);
            }
        }
    }

    public override bool Equals(object obj)
    {
        CustomTaskData otherData = obj as CustomTaskData;

        // Two objects are equal only when both ids are non-null and match; an object with a null
        // id is not even equal to itself.
        if (otherData != null && otherData.taskData?._id != null && taskData?._id != null)
        {
            return otherData.taskData._id == taskData._id;
        }

        return false;
    }

    public override int GetHashCode()
    {
        if(taskData?._id != null)
        {
            return taskData._id.GetHashCode();
        }

        // Null ids hash to 0, which stays consistent because such objects are never equal to
        // anything.
        return 0;
    }
}
