/*
 * A comet that flies on the inherited Bézier path to an artifact part. On arrival it shows the
 * part, plays its particle system, tags it with the id and reports it to the quest controller,
 * then hides itself after 0.2 seconds. It stays idle until data is assigned.
 * SavePartOfArtifactData makes the same report without the arrival visuals and hides the comet at
 * once.
 */
using UnityEngine;

public class AnimationMoveComet : AnimationCometOnUI
{
    public AfterMotionData data;
    
    protected override void FixedUpdate()
    {
        if (data == null)
        {
            return;
        }
        
        MoveObject(startPosition, target);
        // The activeSelf check keeps the arrival step from repeating on later fixed steps once the
        // item has been shown.
        if (Vector3.Distance(transform.position, target) < 0.001f && !data.item.activeSelf)
        {
            ArrivedPartOfArtifact();
        }
    }

    private void ArrivedPartOfArtifact()
    {
        data.item.SetActive(true);
        data.item.GetComponentInChildren<ParticleSystem>().Play();
        data.item.GetComponent<PartsOfArtifactData>().id = data.id;
        QuestController.Instance.ScatterActivePartsOfArtifact(data.scene, data.currentIndex, data.id, 1);
        
        StartCoroutine(ObjectActiveSelf(false, 0.2f,
            () =>
            {
                // Resetting count lets a reused comet start its curve from zero. The after-motion
                // callback is invoked but, unlike the base class, not cleared here.
                count = 0;
                callbackAfterMotion?.Invoke();
            }));
    }
    
    public void SavePartOfArtifactData()
    {
        QuestController.Instance.ScatterActivePartsOfArtifact(data.scene, data.currentIndex, data.id, 1);
        gameObject.SetActive(false);
        count = 0;
    }
    
    /// <summary>
    /// Fixed set of values the arrival needs. currentIndex is the part's index in the controller's
    /// parts list, as passed through ActivateComets.
    /// </summary>
    public class AfterMotionData
    {
        public readonly GameObject item;
        public readonly string id;
        public readonly string scene;
        public readonly int currentIndex;
        
        public AfterMotionData(GameObject obj, string id, int currentIndex, string scene)
        {
            item = obj;
            this.id = id;
            this.currentIndex = currentIndex;
            this.scene = scene;
        }
    }
}
