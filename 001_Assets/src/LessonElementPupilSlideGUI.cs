/*
 * Shows a pupil slide lesson element. On click it opens PupilSlideManager's editor with the slide
 * data and its lesson position, which are wrapped together in PupilSlideGUIData.
 */
using UnityEngine;

using TMPro;


public class LessonElementPupilSlideGUI : DataBinded
{
    public PupilSlideGUIData ElementWithPosition { get; protected set; }

    public override void SetData(object data)
    {
        // Null when data is not a PupilSlideGUIData; OnClick needs a non-null value here.
        ElementWithPosition = data as PupilSlideGUIData;
        base.SetData(data);
    }

    public override void OnClick()
    {
        PupilSlideManager.Instance.SetupAndShowEditorWindow(null, ElementWithPosition.ElementData, ElementWithPosition.LessonPosition);
    }

    public class PupilSlideGUIData
    {
        private SerializablePicturesData<PupilSlideData> elementData;

        private int lessonPosition;

        public SerializablePicturesData<PupilSlideData> ElementData => elementData;

        public int LessonPosition => lessonPosition;

        public PupilSlideGUIData(SerializablePicturesData<PupilSlideData> data, int position = -1)
        {
            // Stores a new SerializablePicturesData built from data, not data itself. A position
            // left out defaults to -1.
            elementData = new SerializablePicturesData<PupilSlideData>(data);
            lessonPosition = position;
        }
    }
}
