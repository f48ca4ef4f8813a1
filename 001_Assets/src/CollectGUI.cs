/*
 * Shows one collectable item's icon and count. It registers itself by GuiName with
 * CollectGUIController once that controller exists, and unregisters on destroy. On uses quest
 * priority and GUI type to decide whether to react, then shows or hides the model. HardOn shows an
 * item without those checks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CollectGUI : MonoBehaviour
{
    [Header("Уникальное имя GUI")] [SerializeField]
    protected string guiName;

    [Header("Просто отделил УНИКАЛЬНОЕ имя, обязательное для заполнения")] [SerializeField]
    protected CollectGuiType collectGuiType;

    [SerializeField] protected GameObject _model;
    [SerializeField] protected Text _text;
    [SerializeField] protected ResourceImage _resourceImage;

    protected int remainQuantity;

    public string GuiName => guiName;
    public CollectGuiType CollectGuiType => collectGuiType;

    protected virtual void OnEnable()
    {
        // Registration is deferred through a coroutine because the controller may not exist yet
        // when this object is enabled.
        StartCoroutine(WaitControllerInit(InitAfterEnable));
    }

    protected IEnumerator WaitControllerInit(System.Action callback)
    {
        // CustomWaitForBoolean receives a check on whether the controller instance is still null,
        // plus the callback to run afterwards.
        yield return new CustomWaitForBoolean(() => CollectGUIController.Instance == null, () => { callback?.Invoke(); });
    }

    protected virtual void InitAfterEnable()
    {
        CollectGUIController.Instance.AddCollectGUI(this);
    }

    protected void OnDestroy()
    {
        CollectGUIController.Instance.RemoveCollectGUI(GuiName);
    }

    public virtual void On(CollectData collectData)
    {
        // Ignored unless the data's quest has high priority, this GUI is of type AnyItems, or the
        // current priority record targets this GUI's type.
        if (!collectData.GetPriorityData().questPriority &&
            collectGuiType != CollectGuiType.AnyItems &&
            CollectGUIController.Instance.PriorityCollectData()?.collectGuiType != collectGuiType) return;

        remainQuantity = collectData.remainQuantity;

        // A missing image or no remaining items hides the GUI instead. remainQuantity has already
        // been stored by this point.
        if (string.IsNullOrEmpty(collectData.itemImagePath) || collectData.remainQuantity <= 0)
        {
            Off();
            return;
        }

        _resourceImage.SetImage(collectData.itemImagePath);
        // With showQuantity set, 3 remaining items show as 3; otherwise the text is blank.
        SetText(collectData.showQuantity ? collectData.remainQuantity.ToString() : "");

        _model.SetActive(true);
    }

    public void HardOn(string imagePath, int quantity = 1)
    {
        // A quantity of 0 is still shown. Only negative quantities and empty paths are rejected.
        if (string.IsNullOrEmpty(imagePath) || quantity < 0) return;

        _resourceImage.SetImage(imagePath);
        SetText(quantity.ToString());

        _model.SetActive(true);
    }

    public virtual void Off()
    {
        _model.SetActive(false);

        SetText("");
    }

    protected void SetText(string text)
    {
        _text.text = text;
    }
}
