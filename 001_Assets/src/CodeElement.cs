/*
 * A selectable code item that hands binding data to list views. GetData builds a Data, keeps it as
 * latestData and points OnChange at that data's Change. An outside change then refreshes the label
 * and tells the editor whether the item is still available.
 */
using Assets.Scripts.Quests;
using System;
using UnityEngine;

[System.Serializable]
public class CodeElement : MonoBehaviour
{
    protected const string CODE_BASE_ID = "code_label_";
    protected const string EMPTY_LABEL = "code_label_empty";
    /// <summary>
    /// Unique per instance; line views pass it to the Code to find their method.
    /// </summary>
    protected string dataID = Guid.NewGuid().ToString();

    [SerializeField] protected Sprite sprite;
    public string id;

    public System.Action OnChange;

    public virtual string LabelId { get { return CODE_BASE_ID + id; } }
    public string DataID { get { return dataID; } }

    public class Data : Binder
    {
        public string labelId;

        public override void Change()
        {
            // The label is refreshed before base.Change runs, then availability is reported to the
            // editor.
            labelId = owner.GetCurrentLabel();

            base.Change();

            if (!IsOwnerAvailable)
            {
                CodeEditor.Instance.ReportIAMUnavailable(this);
                return;
            }
            CodeEditor.Instance.ReportIAMAvailable(this);
        }

        public LessonElement LessonElement
        {
            get { return view as LessonElement; }
        }
    }

    public string Id { get { return id; } }
    public virtual string Label { get { return LanguageControl.languagecontrol.GetbyIndex(LabelId); } }
    public Sprite Sprite { get { return sprite; } }

    protected CodeElement.Data latestData;

    public Data GetData(System.Action<Binder> OnSelect)
    {
        Data _data = new Data()
        {
            id = id,
            labelId = GetCurrentLabel(),
            sprite = GetCurrentSprite(),
            OnSelect = OnSelect,
            owner = this
        };

        // Only the most recent Data receives OnChange; data objects handed out earlier are no
        // longer updated.
        OnChange = _data.Change;

        latestData = _data;

        return _data;
    }

    public Data GetExistingData()
    {
        return latestData;
    }

    public virtual Sprite GetCurrentSprite()
    {
        return sprite;
    }

    protected virtual string GetCurrentLabel()
    {
        return LabelId;
    }

    public virtual bool IsAvailable { get { return true; } }

    public virtual void UnavailableAction(Binder data)
    {

    }
}
