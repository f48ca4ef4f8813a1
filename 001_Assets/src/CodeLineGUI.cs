/*
 * Shows one code line bound to a Method.Data and runs it. Run or RunAsync start a coroutine that
 * highlights the line and calls the method's Run once, or RepeatValue times when it is repeatable,
 * waiting on isRuning until OnStop clears it. The coroutine then unhighlights the line and calls
 * the continuation. A RepeatValue of 0 only prints the method and fakes completion after 0.3
 * seconds. Break stops the coroutines and resets the highlight, and the input field sets
 * RepeatValue clamped to 0–999.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CodeLineGUI : DataBinded, IBreakable
{
    [SerializeField]
    protected Image classImage;
    [SerializeField]
    protected Image methodImage;
    [SerializeField]
    protected Image inputFieldImage;
    [SerializeField]
    protected Text _text;
    [SerializeField]
    protected Color normalColor;
    [SerializeField]
    protected Color highlightedColor;
    [SerializeField]
    protected Sprite normalSprite;
    [SerializeField]
    protected Sprite highlightedSprite;
    [SerializeField]
    protected Sprite errorHighlightedSprite;
    [SerializeField]
    protected Sprite repeatSprite;

    [SerializeField]
    protected Image backGround;
    [SerializeField]
    protected Image delImage;

    [SerializeField]
    protected Image inputBackImage;

    [SerializeField]
    protected InputField _inputField;

    protected Method.Data _data;

    /// <summary>
    /// Set before each step and cleared by OnStop, FakeOnStop or Break; the coroutine yields a
    /// CustomWaitForBoolean built on it after each step.
    /// </summary>
    protected bool isRuning;

    public override void SetData(object data)
    {
        _data = data as Method.Data;
        base.SetData(data);

        if (_data == null) return;

        classImage.sprite = _data.classSprite;
        methodImage.sprite = _data.sprite;
        _text.text = _data.label;

        // Links the data back to this view so code acting on the data can reach the line.
        _data.view = this;
        if (_data.GetMethod.IsContinued) //init repeat elements
        {
            SetRepeatValue();
            EnableRepeatView();
        }

        // While the code is playing, the line is made read-only.
        if (CodeEditor.Instance.Code.playCode)
        {
            SetupForPlayCode();
        }
    }

    public override void OnClick()
    {
        _data?.OnSelect?.Invoke(_data);
    }

    public virtual void ClearSelection()
    {
        _text.color = normalColor;
        backGround.sprite = normalSprite;
    }

    public virtual void Select()
    {
        _text.color = highlightedColor;
        backGround.sprite = highlightedSprite;
        CodeEditor.Instance.Code.SnapToRunMethod(_data.GetMethod.DataID);
    }

    public virtual void ErrorSelect()
    {
        backGround.sprite = errorHighlightedSprite;
        (this as EmptyMethodGUI)?.SetSelection();
    }

    protected IEnumerator OnRun(State state, Action then = null)
    {

        // An unavailable method is skipped entirely, but the continuation still runs so the caller
        // moves on.
        if (_data.GetMethod.IsAvailable)
        {
            Select();

            // Repeatable: the loop runs while i < RepeatValue, so 3 gives three runs and 2.5 also
            // gives three (i = 0, 1, 2). Non-repeatable: any nonzero value gives a single run.
            if (_data.GetMethod.IsRepeatable)
            {
                if (_data.GetMethod.RepeatValue == 0)
                {
                    isRuning = true;
                    _data.GetMethod.Print();
                    // FakeOnStop is called by name through MonoBehaviour.Invoke to stand in for
                    // the callback that Print does not give.
                    Invoke("FakeOnStop", 0.3f);

                    yield return new CustomWaitForBoolean(() => isRuning);
                }

                for (int i = 0; i < _data.GetMethod.RepeatValue; i++)
                {
                    isRuning = true;
                    _data.GetMethod.Run(state, OnStop);

                    yield return new CustomWaitForBoolean(() => isRuning);
                }
            }
            else
            {
                if (_data.GetMethod.RepeatValue == 0)
                {
                    isRuning = true;
                    _data.GetMethod.Print();
                    Invoke("FakeOnStop", 0.3f);

                    yield return new CustomWaitForBoolean(() => isRuning);
                }
                else
                {
                    isRuning = true;
                    _data.GetMethod.Run(state, OnStop);

                    yield return new CustomWaitForBoolean(() => isRuning);
                }
            }

            ClearSelection();
        }

        // A Break stops this coroutine before this point, so the continuation is not called after
        // a Break.
        then?.Invoke();
    }

    private void FakeOnStop()
    {
        isRuning = false;
    }

    protected void OnStop(string msg)
    {
        isRuning = false;
    }

    public void Break()
    {
        // Stopping all coroutines also drops any pending continuation.
        StopAllCoroutines();
        isRuning = false;
        ClearSelection();
    }

    public void Run(State state)
    {
        StartCoroutine(OnRun(state));
    }

    public void RunAsync(State state, Action then)
    {
        StartCoroutine(OnRun(state, then));
    }

    public virtual void SetupForPlayCode()
    {
        if (delImage != null)
        {
            delImage.enabled = false;
        }
        if (inputBackImage != null)
        {
            inputBackImage.enabled = false;
        }
        if (_inputField != null)
        {
            _inputField.interactable = false;
        }
    }

    public void ChangeRunTimer(string number)
    {

    }

    public string GetDataID()
    {
        return _data.owner.DataID;
    }

    /// <summary>
    /// Normalises the text before storing it: "" becomes 0, "-12" becomes 12, "-" becomes "" and
    /// then 0, and "1234" (more than three characters) becomes 999.
    /// </summary>
    public virtual void OnUserInput()
    {
        if (_inputField.text.Length == 0) _inputField.text = "0";

        if (_inputField.text[0] == '-')
            _inputField.text = _inputField.text.Remove(0, 1);
        if (_inputField.text.Length == 0) _inputField.text = "0";

        if (_inputField.text.Length > 3)
            _inputField.text = "999";

        _data.GetMethod.RepeatValue = Convert.ToSingle(_inputField.text);
    }

    private void EnableRepeatView()
    {
        if (_data.GetMethod.IsRepeatable) inputFieldImage.sprite = repeatSprite;

        // Uses the first CanvasGroup and Text under the view, making the repeat input usable and
        // narrowing the label to make room for it.
        var group = _data.view.GetComponentInChildren<CanvasGroup>();
        group.interactable = true;
        group.alpha = 1;

        var labelRect = _data.view.GetComponentInChildren<Text>().rectTransform;
        labelRect.anchorMin = new Vector2(0.068f, 0.5f);
        labelRect.anchorMax = new Vector2(0.64f, 0.5f);
    }

    private void SetRepeatValue()
    {
        // NaN marks an unset value, so the method's standard value is filled in before it is
        // shown.
        if (float.IsNaN(_data.GetMethod.RepeatValue))
        {
            _data.GetMethod.SetStandartRepeatValue();
        }
        _inputField.text = _data.GetMethod.RepeatValue.ToString();
    }
}
