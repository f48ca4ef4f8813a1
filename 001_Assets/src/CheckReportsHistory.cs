/*
 * Records which pupil results have been opened and which of their slides were viewed, saved as one
 * JSON entry named "CheckReportsHistory". Reports are matched by student, lesson and result time,
 * and lookups use the last match. AddReport appends new reports and ViewedSlide marks one slide;
 * both save through SettingsController. ParseSavableObject rebuilds the list from the stored
 * string that contains the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CheckReportsHistory : OnlyHddSavable
{
    public List<ViewedReportData> Reports = new List<ViewedReportData>();
    private const string NAME = "CheckReportsHistory";

    /// <summary>
    /// Wraps the list with the Name field, so ParseSavableObject can find this entry among the
    /// stored strings.
    /// </summary>
    public override string SavableObject => JsonConvert.SerializeObject(new ViewedReport(Reports));

    public override void ParseSavableObject()
    {
        // Takes the first stored string that contains the name text; if none is found, Reports is
        // left as it is, and a match is appended to whatever Reports already holds.
        int index = SettingsController.Instance.OnlyHddObjectsAfterParse.FindIndex(str => str.Contains(NAME));
        if (index > -1)
        {
            JObject nameSettings = (JObject)JsonConvert.DeserializeObject(SettingsController.Instance.OnlyHddObjectsAfterParse[index]);
            
            if (nameSettings != null)
            {
                foreach (JToken report in nameSettings.Value<JArray>("Reports"))
                {
                    Reports.Add(new ViewedReportData((JObject)report));
                }
            }
        }
    }

    /// <summary>
    /// Checks only that a matching report exists; ReportFullViewed also checks its slides.
    /// </summary>
    public bool CheckReportInHistory(PupilWithOneResultData resultData)
    {
        return Reports.Any(report => report.lesson == resultData.lesson && report.student == resultData.student &&
                                     report.time == resultData.result.time);

    }

    /// <summary>
    /// Uses the last matching report; a report with no slides counts as fully viewed, and an
    /// unknown report as not viewed.
    /// </summary>
    public bool ReportFullViewed(PupilWithOneResultData resultData)
    {
        int index = Reports.FindLastIndex(report => report.lesson == resultData.lesson && report.student == resultData.student &&
                                                    report.time == resultData.result.time);
        if (index > -1)
        {
            if (Reports[index].viewedSlides.Count == 0) 
                return true;
            return Reports[index].viewedSlides.All(slide => slide.viewed);
        }

        return false;
    }

    public void AddReport(long student, long lesson, DateTime time, List<ViewedPupilSlide> viewedPupilSlides)
    {
        ViewedReportData reportData = new ViewedReportData(student, lesson, time, viewedPupilSlides);
        // Contains uses Equals, which compares student, lesson, time and slide ids in order but
        // ignores viewed flags, so a repeat of a stored report is not added.
        if (!Reports.Contains(reportData))
        {
            Reports.Add(reportData);
            SettingsController.Instance.SaveObject();
        }
    }

    /// <summary>
    /// Returns null when no report matches or slidePosition is past the end of the list, for
    /// example position 3 with three slides.
    /// </summary>
    private ViewedPupilSlide Slide(PupilWithOneResultData resultData, int slidePosition)
    {
        int index = Reports.FindLastIndex(report => report.lesson == resultData.lesson && 
                                                    report.student == resultData.student &&
                                                    report.time == resultData.result.time);
        if (index > -1 && Reports[index].viewedSlides.Count > slidePosition)
            return Reports[index].viewedSlides[slidePosition];

        return null;
    }

    public bool CheckViewedSlide(PupilWithOneResultData resultData, int slidePosition)
    {
        ViewedPupilSlide viewedSlide = Slide(resultData, slidePosition);
        return viewedSlide != null && viewedSlide.viewed;
    }

    public void ViewedSlide(PupilWithOneResultData resultData, int slidePosition)
    {
        ViewedPupilSlide viewedSlide = Slide(resultData, slidePosition);
        // Saves even when no slide was found.
        viewedSlide?.SlideViewed();

        SettingsController.Instance.SaveObject();
    }

    private class ViewedReport
    {
        public string Name;
        public readonly List<ViewedReportData> Reports;

        public ViewedReport(List<ViewedReportData> Reports)
        {
            Name = NAME;
            this.Reports = Reports;
        }
    }

    public class ViewedReportData
    {
        public readonly long student;
        public readonly long lesson;
        public readonly DateTime time;
        public readonly List<ViewedPupilSlide> viewedSlides;

        public ViewedReportData(long student, long lesson, DateTime time, List<ViewedPupilSlide> viewedSlides)
        {
            this.student = student;
            this.lesson = lesson;
            this.time = time;
            this.viewedSlides = viewedSlides;
        }

        public ViewedReportData(JObject jReportData)
        {
            student = jReportData.Value<long>("student");
            lesson = jReportData.Value<long>("lesson");
            time = jReportData.Value<DateTime>("time");
            // A missing viewedSlides array becomes an empty list, which ReportFullViewed treats as
            // fully viewed.
            viewedSlides = new List<ViewedPupilSlide>(jReportData.Value<JArray>("viewedSlides")?.ToObject<List<ViewedPupilSlide>>() ?? new List<ViewedPupilSlide>());
        }

        /// <summary>
        /// Slide hashes are folded in order, starting at 19 and multiplying by 31; because a slide
        /// hashes only by slideId, viewed flags do not change the result.
        /// </summary>
        public override int GetHashCode()
        {
            return student.GetHashCode()
                   ^ lesson.GetHashCode()
                   ^ time.GetHashCode() 
                   ^ viewedSlides.Aggregate(19, (current, attempt) => current * 31 + attempt.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            ViewedReportData other = obj as ViewedReportData;
            return other != null && student == other.student && lesson == other.lesson && time == other.time
                   && viewedSlides.SequenceEqual(other.viewedSlides);
        }

    }

    /// <summary>
    /// Slide entry that is compared and hashed by slideId alone.
    /// </summary>
    public class ViewedPupilSlide
    {
        public readonly string slideId;
        public bool viewed;

        private const string THIS_NOT_SLIDE = "ThisNotSlide";

        /// <summary>
        /// Placeholder entry created already viewed, so a non-slide position does not stop a report
        /// from counting as fully viewed.
        /// </summary>
        public static ViewedPupilSlide CreateNotSlideElement() => new ViewedPupilSlide(THIS_NOT_SLIDE, true);

        public ViewedPupilSlide(string slideId, bool viewed)
        {
            this.slideId = slideId;
            this.viewed = viewed;
        }

        public void SlideViewed() => viewed = true;

        public override int GetHashCode()
        {
            return slideId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            ViewedPupilSlide other = obj as ViewedPupilSlide;
            return other != null && slideId == other.slideId;
        }
    }
}
