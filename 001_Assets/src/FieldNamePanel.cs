/*
 * Shows a panel with a name above the on-screen keyboard while it is open. Awake publishes the
 * instance. SetInputName copies the text and enables the component. Update hides the window and
 * disables the component as soon as the keyboard is gone, so Update stops running until the next
 * SetInputName.
 */
using UnityEngine;
using UnityEngine.UI;

public class FieldNamePanel :
    MonoBehaviour
{
    public static FieldNamePanel Instance { get; private set; }

    [SerializeField]
    private GameObject window;

    [SerializeField]
    private GameObject nameField;

    [SerializeField]
    private Text panelText;
    
    private int keyboardBodyHeight;
    private int keyboardInputHeight;
    private bool updated;
    private float nameFieldHeight = 80f;
    private AndroidJavaObject mUnityPlayer;
    private RectTransform nameFieldRT; 

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        nameFieldRT = nameField.GetComponent<RectTransform>();
        // Starts from the height laid out in the scene; SetPanelHeight lowers it when the space
        // above the keyboard is smaller.
        nameFieldHeight = nameFieldRT.rect.height;

        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            mUnityPlayer = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Get<AndroidJavaObject>("mUnityPlayer");

        }
    }

    private void Update()
    {
        if (TouchScreenKeyboard.visible)
            UpdateKeyboardValues();
        else
            HidePanel();
    }

    public void HidePanel()
    {
        window.SetActive(false);
        EnableScript(false);
    }

    private void ShowPanel()
    {
        window.SetActive(true);
    }

    private void EnableScript(bool enable)
    {
        enabled = enable;
    }

    public void SetInputName(Text inputName)
    {
        panelText.text = inputName.text;
        EnableScript(true);
    }

    public void UpdateKeyboardValues()
    {
    }

    /// <summary>
    /// Positions the panel only after the same body and input heights arrive on two calls in a row,
    /// and only when the body height is non-zero. A changed reading stores the new values and
    /// clears updated, so the next matching call runs SetPanelPosition.
    /// </summary>
    private void UpdateValues(int bodyHeight, int inputHeight)
    {
        if (keyboardBodyHeight == bodyHeight && keyboardInputHeight == inputHeight)
        {
            if (!updated)
            {
                updated = true;
                if (keyboardBodyHeight != 0)
                {
                    SetPanelPosition();
                }
            }
            return;
        }

        updated = false;
        keyboardBodyHeight = bodyHeight;
        keyboardInputHeight = inputHeight;
    }

    private void SetPanelPosition()
    {
        int keyboardHeight = keyboardBodyHeight + keyboardInputHeight; //высота клавиатуры + высота разрешения инпута
        // Screen.height / 2 is integer division, and the subtraction measures the keyboard top
        // from the screen centre. Example: height 1920, body 800 and input 100 give keyboardHeight
        // 900, bottomY -60 and screenUpper 1020; with nameFieldHeight 80 the field goes to y -20.
        int bottomY = keyboardHeight - Screen.height / 2; // координата y панели выше клавиатуры
        int screenUpper = Screen.height - keyboardHeight; // расстояние от высоты клавиатуры до верха экрана
        if (screenUpper < nameFieldHeight) // если высота разрешения инпута больше расстояния от высоты клавиатуры до верха экрана
        {
            SetPanelHeight(screenUpper); // подрезаем высоту панели
        }
        float targetYPosition = bottomY + nameFieldHeight / 2f; // целевая координата y панели
        nameField.transform.localPosition = new Vector3(0, targetYPosition, 0);
        ShowPanel();
    }

    private void SetPanelHeight(float newHeight) //метод подрезает высоту панели
    {
        nameFieldRT.sizeDelta = new Vector2(nameFieldRT.rect.width, newHeight);
        nameFieldHeight = newHeight;
    }
}
