/*
 * After Ctrl+C, waits 0.01 seconds, then removes every shortest <...> span from the system
 * clipboard text, so copied rich-text tags are dropped.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Assets.Scripts.CL
{
	public class BufferTagRemover : MonoBehaviour
	{
		private void Update()
		{
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C))
			{
				Invoke("CleanClipboard", 0.01f);
			}
		}

		private void CleanClipboard()
		{
			string officialText = GUIUtility.systemCopyBuffer;
			if (officialText.Contains("<"))
			{
				GUIUtility.systemCopyBuffer = Regex.Replace(officialText, "<.*?>", "");
			}
		}
	}
}
