/*
 * Test request entry in a details list with a completion marker. Clicking hooks the details test
 * view into TestView, then plays the test.
 */
using UnityEngine;

public class DetailsTestRequestGUI : PlayerElementTestGUIRequest
{
    [SerializeField] private GameObject completeMarker;

    public void ShowCompleteMarker(bool show)
    {
        completeMarker.SetActive(show);
    }

    public override void OnClick()
    {
        TestView.Instance.showTestView += DetailsTestGUI.ShowTestView;
        TestRequestManager.Instance.PlayTestRequest(CreateElementTestData);
    }

    /// <summary>
    /// The empty override means this entry sets no finish-test callback.
    /// </summary>
    protected override void SetFinishTestCallback()
    {
    }
}
