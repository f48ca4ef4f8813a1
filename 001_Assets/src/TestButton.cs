/*
 * A test picture tile loads its sprite by id, forwards clicks to the active test and shows results
 * through outlines and Animator flags. SetUp fixes the id, position and blend-animation name for
 * the number of pictures, then loads the image and clears the outlines. The green and red Blink
 * outlines mark hints and errors. Animator bools OnStart, Scale, Success, FailTest and the chosen
 * blend flag combine into the start, zoomed, success, failure and blocked states.
 */
using System;
using Unity.VectorGraphics;
using UnityEngine;

public class TestButton : MonoBehaviour
{

    [SerializeField] protected SVGImage button;
    [SerializeField] protected Animator buttonAnimator;
    [SerializeField] protected Blink greenOutLine;
    [SerializeField] protected Blink redOutLine;
    [SerializeField] protected string blendAnimationName;
    [SerializeField] protected string blendAnimationNameTwoPictures;
    [SerializeField] protected string blendAnimationNameSixPictures;
    [SerializeField] protected string startAnimationName;

    protected string currentBlendAnimationName;

    public string id { get; protected set; }
    public int positionInTest { get;  protected set; }
    /// <summary>
    /// Parameter names are hashed once and shared by all buttons.
    /// </summary>
    protected static readonly int Scale = Animator.StringToHash("Scale");
    protected static readonly int Success = Animator.StringToHash("Success");
    protected static readonly int FailTest = Animator.StringToHash("FailTest");
    protected static readonly int OnStart = Animator.StringToHash("OnStart");

    public Sprite TestImage => button.sprite;
    public bool GreenMarkerShowed => greenOutLine.HintActiveSelf;
    public bool TestOnStart => buttonAnimator.GetBool(OnStart);

    /// <summary>
    /// Must run before BlockedTest or OnStartTest, which rely on the blend name set here.
    /// </summary>
    public void SetUp(string id, int positionInTest, int imagesInTestCount)
    {
        this.id = id;
        this.positionInTest = positionInTest;
        SetBlendName(imagesInTestCount);
        SetImage();
        HideLights();
    }

    protected void SetBlendName(int imagesInTestCount)
    {
        // Only 2, 4 and 6 pictures have a blend animation; any other count leaves the previous
        // name in place.
        switch (imagesInTestCount)
        {
            case 2:
                currentBlendAnimationName = blendAnimationNameTwoPictures;
                break;
            case 4:
                currentBlendAnimationName = blendAnimationName;
                break;
            case 6:
                currentBlendAnimationName = blendAnimationNameSixPictures;
                break;
        }
    }

    protected void SetImage()
    {
        // Tries the picture cache first. If the cached entry has no sprite, the lesson picture is
        // loaded under the id with a PNG extension.
        PictureRepository.Instance.TryGetAndPut(id, PictureRepository.GetFactPicturePath(id), async cachedPicture =>
        {
            if (cachedPicture.sprite != null)
            {
                UpdatePicture(cachedPicture);
            }
            else
            {
                var lesson = await PictureRepository.Instance.GetLessonPicture(PictureRepository.ChangeExtensionToPNG(id), button);
                UpdatePicture(lesson);   
            }
        }, button);
    }

    void UpdatePicture(PictureRepository.PictureCacheObject cachedObj)
    {
        button.sprite = cachedObj.sprite;
    }

    public virtual void OnClick()
    {
        // Clicks are ignored until the active test is ready; otherwise the button's id goes to
        // ActiveTest.OnClickButtonTestAction.
        if (!TestController.Instance.TestReadyToInteract)
        {
            return;
        }
        AudioManager.ClickSound();
        TestController.Instance.ActiveTest.OnClickButtonTestAction(id);
    }

    public void GreenLight()
    {
        greenOutLine.Show();
    }

    public void RedLight()
    {
        // The green outline is hidden first so only the red one is visible.
        greenOutLine.Hide();
        redOutLine.Show();
    }

    public void OneBlinkRedLight()
    {
        greenOutLine.Hide();
        redOutLine.ShowOneBlink();
    }

    public virtual void ResetButtonState()
    {
        HideLights();
    }

    public void Highlight(bool show = true)
    {
        // Toggles the green outline object directly instead of using Show/Hide.
        greenOutLine.SetActive(show);
    }

    public void HideLights()
    {
        redOutLine.Hide();
        greenOutLine.Hide();
    }

    /// <summary>
    /// Must be run as a coroutine; clears both outlines after delay seconds of real time.
    /// </summary>
    public System.Collections.IEnumerator HideLightsIEnumerator(float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay);
        HideLights();
    }

    public void ShowTestButton(bool show)
    {
        gameObject.SetActive(show);
    }

    public void ShowBigImage()
    {
        TestView.Instance.ShowBigImage(TestImage);
    }

    /// <summary>
    /// Clears FailTest before setting Scale so the two states do not overlap.
    /// </summary>
    public void ScaleImage()
    {
        buttonAnimator.SetBool(FailTest, false);
        buttonAnimator.SetBool(Scale, true);
    }
    public void SuccessAnswer()
    {
        buttonAnimator.SetBool(OnStart, false);
        buttonAnimator.SetBool(FailTest, false);
        buttonAnimator.SetBool(Success, true);
    }
    public void FailedAnswer()
    {
        buttonAnimator.SetBool(FailTest, true);
        buttonAnimator.SetBool(Scale, false);
        buttonAnimator.SetBool(Success, false);
    }
    /// <summary>
    /// Clears the result flags and sets the blend flag for this picture count.
    /// </summary>
    public void BlockedTest()
    {
        buttonAnimator.SetBool(Success, false);
        buttonAnimator.SetBool(OnStart, false);
        buttonAnimator.SetBool(FailTest, false);
        buttonAnimator.SetBool(currentBlendAnimationName, true);   
    }

    public void OnStartTest()
    {
        // Already started: nothing changes.
        if (buttonAnimator.GetBool(OnStart))
        {
            return;
        }
        // A zoomed picture becomes a failed answer instead of restarting.
        if (buttonAnimator.GetBool(Scale))
        {
            FailedAnswer();
            return;
        }
        buttonAnimator.SetBool(OnStart, true);
        buttonAnimator.SetBool(Scale, false);
        buttonAnimator.SetBool(Success, false);
        if (TestController.Instance.ActiveTest != null)
        {
            
            // A blocked button leaves that state by clearing its blend flag; otherwise the start
            // animation plays from its beginning.
            if (buttonAnimator.GetBool(currentBlendAnimationName))
            {
                buttonAnimator.SetBool(currentBlendAnimationName, false);
            }
            else
            {
                buttonAnimator.Play(startAnimationName);
            }
        }
    }
}
