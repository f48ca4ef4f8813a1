/*
 * View for one folder: SetUp binds a FolderEntity, shows or hides the object, and wires the
 * markup, tooltip and delete button. Button handlers play a click sound and then raise UnityEvents
 * that the creating controller subscribes to.
 */
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Scripts.CL.UI;

public class FolderUI : MonoBehaviour
{
    [SerializeField]
    private Button deleteButton;
    [SerializeField]
    private DelegateToolTipHolder delegateToolTip;
    [SerializeField]
    private SVGImage image;
    [SerializeField]
    private DesktopCustomMarkupGUI customMarkup;
    private FolderEntity data;

    public UnityEvent<FolderUI> OnClickDeleteButton;
    public UnityEvent<FolderEntity> OnClicked;
    public UnityEvent<FolderUI> OnClickTagButton;

    public FolderEntity Data => data;

    public bool IsEmpty => Data == null;

    public MaskableGraphic Maskable => image;

    public Sprite Icon
    {
        get { return image.sprite; }
        set { image.sprite = value; }
    }

    public void SetUp(FolderEntity data)
    {
        this.data = data;

        // A null entity hides the object and skips the rest, leaving IsEmpty true.
        base.gameObject.SetActive(data != null);
        if (data == null)
        {
            return;
        }
        this.name = "Folder_" +  data.Name;
        
        customMarkup.SetData(data.ID);

        SetUpButtons();
        // The tooltip reads the name each time it is shown, from the entity captured here.
        delegateToolTip.LinkToolTip(() => data.Name);
    }

    public void OnClickDelete()
    {
        AudioManager.ClickSound();
        OnClickDeleteButton?.Invoke(this);
    }

    public void OnClick()
    {
        AudioManager.ClickSound();
        OnClicked?.Invoke(data);
    }

    public void OnClickTag()
    {
        AudioManager.ClickSound();
        OnClickTagButton?.Invoke(this);
    }

    private void SetUpButtons()
    {
        // Read-only developer folders get no delete button.
        deleteButton.gameObject.SetActive(!data.IsReadOnly);
    }
}
