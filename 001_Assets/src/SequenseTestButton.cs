/*
 * A test button for sequence tests that carries an image alias and a drag handle. SetUp stores the
 * id, position and alias, refreshes the image, wires dragging and hides the lights. Starting a
 * drag hides the lights and records this button's position as the dragged element. A click goes
 * first to the test view and then to the active test.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SequenseTestButton : TestButton
{
    [SerializeField]
    private SequenceTestImageDragObject dragTestButton;

    private Action hideDragPointer;

    public string AliasImage { get; private set; }

    public void SetUp(string id, string aliasImage, int positionInTest)
    {
        this.id = id;
        this.positionInTest = positionInTest;
        AliasImage = aliasImage;

        SetImage();
        SetDragActions();
        HideLights();
    }

    public void ResetDrag()
    {
        dragTestButton.ResetDrag();
    }

    public override void ResetButtonState()
    {
        base.ResetButtonState();
        ResetDrag();
    }

    private void SetDragActions()
    {
        dragTestButton.SetDragActions(id, () =>
        {
            HideLights();
            TestView.Instance.SetDraggableElementIndex(positionInTest);
        });
    }

    public override void OnClick()
    {
        AudioManager.ClickSound();

        TestView.Instance.OnClickSequenceTestButton(id, positionInTest);
        TestController.Instance.ActiveTest.OnClickButtonTestAction(id);
    }
}
