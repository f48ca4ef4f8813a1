/*
 * Runs the base click handling, then checks the answers right away on every click.
 */
using UnityEngine;
using UnityEngine.UI;

public class SixPicturesOneRight : BaseTest
{
    public override void OnClickButtonTestAction(string imageId)
    {
        base.OnClickButtonTestAction(imageId);
        TestController.Instance.CheckAnswers();
    }
}
