/*
 * Artifact part mover that switches off any Animator before capturing its start. On disable it
 * notifies the quest GUI, disables itself and returns to its default position.
 */
using UnityEngine;

public class AnimationPartOfArtifact : AnimationObjects
{
    protected override void Start()
    {
        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().enabled = false;
        }
        base.Start();
    }
    
    protected override void OnDisable()
    {
        QuestGUI.Instance.CheckForPiecesAI();
        // With the component disabled, movement stops until CollectPartOfArtifact enables it
        // again.
        enabled = false;
        base.OnDisable();
    }
}
