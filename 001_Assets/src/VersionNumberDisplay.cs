/*
 * On Start, shows the application version with a "ver. " prefix.
 */
using TMPro;
using UnityEngine;

public class VersionNumberDisplay : MonoBehaviour
{
	[SerializeField] private TMP_Text versionNumber;

	void Start()
	{
		versionNumber.text = "ver. " + Application.version;
	}
}
