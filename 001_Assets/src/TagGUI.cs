/*
 * Shows one tag as a clickable chip. Clicking adds the tag to the current lesson or removes it,
 * depending on the bound data's added flag. SetData rebinds the text, width and click handler.
 * AddTag and RemoveTag change the lessons controller first, and only when that succeeds do they
 * update the tags editor's lists and re-run its filter. TagGUIData holds a trimmed, capitalized
 * tag and compares by that text alone.
 */
using UnityEngine;
using UnityEngine.UI;

public class TagGUI : DataBinded
{
    [SerializeField] private Text tagText;
    [SerializeField] private GameObject removeImage;
    [SerializeField] private GameObject addedTagMarker;
    [SerializeField] private Button button;
    [SerializeField] private CardToolTipHolder toolTip;

    public TagGUIData TagGuiData { get; protected set; }

    private const int MAX_SYMBOL_COUNT = 14;

    public override void SetData(object data)
    {
        // TagGuiData is assigned before the null check, so binding null also clears it.
        TagGuiData = data as TagGUIData;
        base.SetData(data);
        if (data == null)
        {
            return;
        }

        SetTagText();
        SetGameObjectSize();
        SetButtonClick();
    }

    public void ShowTag()
    {
        // Only the tag string goes to the base binding, and TagGuiData is left as it is; HideTag
        // passes null to the base in the same way.
        base.SetData(TagGuiData.Tag);
    }

    public void HideTag()
    {
        base.SetData(null);
    }

    protected void SetTagText()
    {
        var tempStr = TagGuiData.Tag.ToCharArray();
        // For example, a 20-character tag shows its first 14 characters plus "..." and turns the
        // tooltip on with the full tag, while a 14-character tag shows as is with the tooltip off.
        if (tempStr.Length <= MAX_SYMBOL_COUNT)
        {
            tagText.text = TagGuiData.Tag;
        }
        else
        {
            tagText.text = new string(tempStr.SubArray(0, MAX_SYMBOL_COUNT)) + "...";
        }

        toolTip.SetCardNameToToolTip(TagGuiData.Tag);
        toolTip.enabled = tempStr.Length > MAX_SYMBOL_COUNT;
    }

    private void SetButtonClick()
    {
        // Listeners are cleared first so a rebound chip never keeps both AddTag and RemoveTag on
        // one click.
        button.onClick.RemoveAllListeners();
        if (TagGuiData.AddedTag)
        {
            button.onClick.AddListener(RemoveTag);
            ShowAddedTagMarkers(true);
        }
        else
        {
            button.onClick.AddListener(AddTag);
            ShowAddedTagMarkers(false);
        }
    }

    private void ShowAddedTagMarkers(bool show)
    {
        addedTagMarker.SetActive(show);
        removeImage.SetActive(show);
    }

    public virtual void AddTag()
    {
        ContentController.Instance.ClickSound();
        // When the editor's max-count check is true, the click does nothing beyond the sound.
        if (CardsAppSchoolTagsEditor.Instance.CheckMaxTagCount)
        {
            return;
        }

        if (CardsAppLessonsController.Instance.AddTag(TagGuiData.Tag))
        {
            CardsAppSchoolTagsEditor.Instance.AddTagToUserTags(TagGuiData.Tag);
            CardsAppSchoolTagsEditor.Instance.ClearTagField();
            HideTag();
            CardsAppSchoolTagsEditor.Instance.FilterCustomTags();
        }
        else
        {
            Debug.Log("Такой тэг уже добавлен!");
        }
    }

    public void RemoveTag()
    {
        ContentController.Instance.ClickSound();

        if (CardsAppLessonsController.Instance.RemoveTag(TagGuiData.Tag))
        {
            var tempTagGUI = TagGuiData;
            CardsAppSchoolTagsEditor.Instance.RemoveTagFromUserTags(tempTagGUI);
            CardsAppSchoolTagsEditor.Instance.ShowCustomTag(tempTagGUI.Tag);
            CardsAppSchoolTagsEditor.Instance.FilterCustomTags();
        }
        else
        {
            Debug.Log("Такого тэга нет в списке!");
        }
    }

    private void SetGameObjectSize()
    {
        // Width is fitted to the text, with half the remove icon's width passed as the extra
        // amount.
        gameObject.transform.ChangeWidthGameObjByTextSize(tagText, ((RectTransform)removeImage.transform).sizeDelta.x / 2);
    }

    public class TagGUIData
    {
        private readonly string tag;
        private readonly bool addedTag;

        public string Tag
        {
            get { return tag; }
        }

        public bool AddedTag
        {
            get { return addedTag; }
        }

        public TagGUIData(string tag, bool addedTag = false)
        {
            // The tag is trimmed and then passed through FirstCharToUpper, so equality and hashing
            // use the normalized text; a null tag throws on Trim.
            this.tag = tag.Trim().FirstCharToUpper();
            this.addedTag = addedTag;
        }

        public TagGUIData(TagGUIData data)
        {
            // The copy constructor takes the already-normalized fields as they are.
            tag = data.tag;
            addedTag = data.addedTag;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var data = obj as TagGUIData;
            // AddedTag is ignored, so an added and a non-added tag with the same text are equal;
            // GetHashCode also uses only the tag, which keeps the two consistent.
            return data != null && tag == data.tag;
        }

        public override int GetHashCode()
        {
            return tag.GetHashCode();
        }
    }
}
