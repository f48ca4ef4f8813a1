/*
 * Singleton that holds the current collect records and the registered CollectGUI instances, keyed
 * by name. SetGui stores or replaces a record, then passes it to each GUI whose type fits, and
 * each GUI applies its own priority check in On. The reset and clear methods hide all GUIs and
 * drop the stored records.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CollectGUIController : MonoBehaviour
{
    private List<CollectData> collectDataList = new List<CollectData>();
    public readonly Dictionary<string, CollectGUI> collectGuis = new Dictionary<string, CollectGUI>();

    public static CollectGUIController Instance { get; private set; }

    public List<CollectData> CollectDataList => collectDataList;

    public CollectData PriorityCollectData()
    {
        return collectDataList.FirstOrDefault(data => data.GetPriorityData().questPriority);
    }

    private void Awake()
    {
        // A later instance is destroyed unless PreloaderContent.outOfAccount is set, in which case
        // it takes over as the instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }
    }

    public void AddCollectGUI(CollectGUI gui)
    {
        // The first GUI registered under a name is kept. Later ones with the same name are
        // ignored.
        if (!collectGuis.ContainsKey(gui.GuiName))
        {
            collectGuis.Add(gui.GuiName, gui);
        }
    }

    public void RemoveCollectGUI(string guiName)
    {
        if (collectGuis.ContainsKey(guiName))
        {
            collectGuis.Remove(guiName);
        }
    }

    public void SetGui(CollectData newCollectData)
    {
        if (newCollectData == null) return;

        AddOrUpdateCollectDatas(newCollectData);
        foreach (var collectData in collectGuis.Values)
        {
            // AnyItems GUIs receive the record only when its quest has high priority. Other GUIs
            // receive it only when their type equals the record's type.
            if (collectData.CollectGuiType == CollectGuiType.AnyItems && !newCollectData.GetPriorityData().questPriority ||
                collectData.CollectGuiType != CollectGuiType.AnyItems && collectData.CollectGuiType != newCollectData.collectGuiType)
            {
                continue;
            }

            // The GUIs are updated even when AddOrUpdateCollectDatas did not store the record.
            collectData.On(newCollectData);
        }
    }


    public void AddOrUpdateCollectDatas(CollectData newCollectData)
    {
        var index = collectDataList.FindIndex(gui => gui.Equals(newCollectData));

        // An existing record for the same quest is replaced whatever its remaining count.
        if (index > -1)
        {
            collectDataList[index] = newCollectData;
            return;
        }

        // A new record is kept only if its remaining count is 0 or more. A new quest with -1 is
        // not added.
        if (newCollectData.remainQuantity > -1)
        {
            collectDataList.Add(newCollectData);
        }
    }

    public void RemoveCollectData(string questId)
    {
        var index = collectDataList.FindIndex(gui => gui.quest == questId);

        if (index > -1)
        {
            collectDataList.RemoveAt(index);
        }
    }

    public void OffAllCollectGUI()
    {
        foreach (var collectGUI in collectGuis)
        {
            collectGUI.Value.Off();
        }
    }

    public void ClearCollectDatas()
    {
        collectDataList.Clear();
    }

    public void ResetCollectGUIS()
    {
        OffAllCollectGUI();
        ClearCollectDatas();
    }
}
