/*
 * Opens the configured URL through Application.OpenURL when the attached button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OpenerLink : MonoBehaviour
{
    [SerializeField]
    private string link;
    [SerializeField]
    private Button button;

    private void Awake()
    {
        button.onClick.AddListener(() => Application.OpenURL(link));
    }
}
