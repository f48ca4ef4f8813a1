/*
 * Shows a request id after CheckMicroAndFilterRequestId; null or non-string data becomes "" first.
 */
using UnityEngine;
using UnityEngine.UI;

public class RequestInfoGUI : DataBinded
{
	[SerializeField]
	private Text text;

	public override void SetData(object data)
	{
		base.SetData(data);
		string requestId = data as string ?? "";
		LessonElementRequestManager<SerializablePicturesData>.CheckMicroAndFilterRequestId(ref requestId);
		text.text = requestId;
	}
}
