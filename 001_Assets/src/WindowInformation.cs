/*
 * Information popup that fills its title and body with the localization of the config's Title and
 * Text, then activates its own GameObject; Hide deactivates it.
 */
using TMPro;
using UnityEngine;

public class WindowInformation : MonoBehaviour
{
    [SerializeField]
    private TMP_Text title;
    [SerializeField]
    private TMP_Text textField;
        
    public void Show(InformationWindowTextConfig windowTextConfig)
    {
        title.text = windowTextConfig.Title.GetLocalization();
        textField.text = windowTextConfig.Text.GetLocalization();

        gameObject.SetActive(true);
    }    

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
