/*
 * Shows its model only while the quest stage lies in the inclusive from..to range, and adds itself
 * to QuestController's staged GUI list. Start defers setup until QuestController's scene check
 * runs the callback; OnEnable re-syncs and re-registers only after that first setup, and OnDisable
 * removes it.
 */
using UnityEngine;

public class StagedGUI : MonoBehaviour
{
    [SerializeField] protected int from;
    [SerializeField] protected int to = 999999999;
    [SerializeField] protected GameObject model;
    protected VersionObject versionObject;
    private bool started;

    public virtual void OnStageChanged(int stage)
    {
        // With a VersionObject present, the model is left as it is unless the version matches;
        // e.g. from 3, to 5 shows it at stages 3 to 5.
        if (versionObject == null)
            model.SetActive(from <= stage && stage <= to);
        else if (versionObject.IsSameVersion(VersionController.Instance.Version, VersionController.Instance.Platform,
            VersionController.Instance.Build, VersionController.Instance.Sync,VersionController.Instance.BaseSensorState))
            model.SetActive(from <= stage && stage <= to);
    }

    protected void Start()
    {
        QuestController.Instance.CheckCurrentSceneAndExecute(() =>
        {
            versionObject = GetComponent<VersionObject>();
            OnStageChanged(QuestController.Instance.Stage);
            QuestController.Instance.AddStagedGuiToList(this);
            started = true;
        });
    }

    protected void OnEnable()
    {
        if (!started)
            return;
        OnStageChanged(QuestController.Instance.Stage);
        QuestController.Instance.AddStagedGuiToList(this);
    }

    protected void OnDisable()
    {
        QuestController.Instance.RemoveStagedGuiFromList(this);
    }
}
