/*
 * A selectable list item that shows a CodeElement's localized label and sprite and forwards clicks
 * to the element's select callback. The data is cached, so ResetData can rebuild the view from it.
 * Items owned by a Class also switch to highlighted colors when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class LessonElement : DataBinded {
    [SerializeField] protected Image image;
    [SerializeField] protected Text _text;
    [SerializeField] protected string _id;
    [SerializeField] protected string labelId;
    public Action<Binder> OnSelect { get; set; }
    [SerializeField] protected Color normalColor, highlightedColor;
    [SerializeField] protected Sprite normalSprite, highlightedSprite;
    [SerializeField] protected Image backGround;
    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
    }

    private CodeElement.Data codeElement;

    public string Label {
        get {
            // Looked up on every read, so the text follows whatever labelId holds at that moment.
            return LanguageControl.languagecontrol.GetbyIndex (labelId);
        }
    }

    public string Id {
        get {
            return _id;
        }
    }

    public void Select () {
        if (OnSelect != null)
            OnSelect (codeElement);
    }

    public override void SetData (object data) {
        codeElement = data as CodeElement.Data;
        Setup ();
    }

    public override void ResetData () {
        Setup ();
    }

    private void Setup () {
        // Base binding gets the cached data even when it is null; the rest of the setup is skipped
        // in that case.
        base.SetData (codeElement);
        if (codeElement == null)
            return;
        codeElement.view = this;
        labelId = codeElement.labelId;
        _id = codeElement.id;
        _text.text = Label;
        OnSelect = codeElement.OnSelect;
        image.sprite = codeElement.sprite;
    }

    public override void OnClick () {
        Select ();
        // Only Class items highlight; ClearSelection restores the normal look.
        if (codeElement.owner is Class)
        {
            ShowSelection();
        }
    }

    public void ShowSelection()
    {
        _text.color = highlightedColor;
        backGround.sprite = highlightedSprite;
    }

    public void ClearSelection()
    {
        _text.color = normalColor;
        backGround.sprite = normalSprite;
    }
}
