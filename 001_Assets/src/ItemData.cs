/*
 * Decides whether an item is active at a stage: a non-negative version means inside
 * fromStage..toStage, a negative one means outside it, and the item must also not be reported by
 * CheckPartProjectInSave unless its id contains "collectable".
 */
using System;

[Serializable]
public class ItemData: PrototypeData
{
    public int fromStage;
    public int toStage;
    
    public bool IsActive(int stage)
    {
        var isInFreeRoam = !SaveController.Instance.CheckPartProjectInSave(_id) || _id.Contains("collectable");
        
        return version >= 0
            ? isInFreeRoam && fromStage <= stage && stage <= toStage
            : isInFreeRoam &&  (stage < fromStage || stage >= toStage);
    }
}
