/*
 * Lesson card GUI that fills the name, id label, video flag, logo and themes from a
 * LessonResponseData. For any other data type, only the base handling runs.
 */
using System.Globalization;

public class FileDeleteInLessonGUI : CoreLessonGUI
{
    private const string CURRENT_LESSON = "interface_label_1174";
    
    public override void SetData(object data)
    {
        lessonData = data as LessonResponseData;
        base.SetData(data);
        if (lessonData == null) return;
        SetHasVideo();
        SetLogo();
        SetTexts();
        SetThemes();
    }

    protected void SetTexts()
    {
        lessonName.text = lessonData.content.Label;
        // An id of -1 shows a localized label; any other id is shown as "№ " plus the number in
        // invariant-culture digits, for example "№ 42".
        string id = lessonData.id == -1 ? CURRENT_LESSON.GetLocalization() : "№ " + lessonData.id.ToString(CultureInfo.InvariantCulture);
        lessonId.text = id;
    }
}
