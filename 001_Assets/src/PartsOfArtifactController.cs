/*
 * Manages a scene's artifact parts. On Awake it restores the parts saved for this scene,
 * activating each with a random sprite rotation and its saved label as id. ScatteringArtifact
 * picks a random hidden part not already chosen, rotates its sprite and has the rewards object
 * send a comet there carrying the reward id. The chosen indexes stay blocked until
 * CollectPartOfArtifact clears them after a part is collected.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class PartsOfArtifactController : MonoBehaviour
{
    [SerializeField] private List<GameObject> parts;
    [SerializeField] private string scene;

    /// <summary>
    /// Holds indexes already given to a comet, so several scatters before the comets arrive pick
    /// different parts.
    /// </summary>
    private readonly List<int> badIndex = new List<int>();

    private int RandomIndex
    {
        get
        {
            var random = new Random();
            var indexes = new List<int>();
            for (var i = 0; i < parts.Count; i++)
            {
                if (!parts[i].activeSelf && !badIndex.Contains(i))
                {
                    indexes.Add(i);
                }
            }
            // Candidates are parts that are inactive and not yet chosen. For example, with 5 parts
            // where 0 and 2 are active and badIndex holds 3, the result is 1 or 4. With no
            // candidates, Next(0, 0) returns 0 and indexing the empty list throws.
            return indexes[random.Next(0, indexes.Count)];
        }
    }

    void Awake()
    {
        CurrentSceneActiveParts();
    }

    private void CurrentSceneActiveParts()
    {
        if (SaveController.Instance.GetGameDataFromSave.activePartsOfArtifact
            .Any(part => part._id == scene))
        {
            var savedParts = SaveController.Instance.GetGameDataFromSave.activePartsOfArtifact
                .FindAll(part => part._id == scene);

            for (var i = 0; i < parts.Count; i++)
            {
                // A saved entry belongs to a part when its version equals the part's list index,
                // and its label becomes the part's id.
                if (!savedParts.Any(part => part.version == i))
                {
                    continue;
                }
                var spriteTransform = parts[i].GetComponentInChildren<SpriteRenderer>().transform;
                // The z term is a whole number of degrees from 0 to 359, because the integer Range
                // excludes its upper bound.
                spriteTransform.Rotate(new Vector3(spriteTransform.position.x, spriteTransform.position.y, UnityEngine.Random.Range(0, 360)));
                parts[i].SetActive(true);
                parts[i].GetComponent<PartsOfArtifactData>().id = savedParts.Find(part => part.version == i).label;
            }
        }
    }

    public void ScatteringArtifact(string id)
    {
        var index = RandomIndex;
        var part = parts[index];
        var spriteRenderer = part.GetComponentInChildren<SpriteRenderer>();
        badIndex.Add(index);
        
        spriteRenderer.transform.Rotate(new Vector3(spriteRenderer.transform.position.x, spriteRenderer.transform.position.y, UnityEngine.Random.Range(0, 360)));
        
        RewardsWithScatteringOfArtifact.instance.ActivateComets(part.transform.position, part, id, index, scene);
    }

    public void CollectPartOfArtifact(GameObject part, PartsOfArtifactData data)
    {
        AudioManager.instance.Play("Artifact indoor");
        // Enabling the part's mover starts its flight toward its target, and
        // AnimationPartOfArtifact turns itself off again once the part is disabled.
        part.GetComponent<AnimationPartOfArtifact>().enabled = true;
        QuestController.Instance.CollectPartOfArtifact(data.id, 1, scene);
        // Clearing the list makes every hidden part eligible for scattering again.
        badIndex.Clear();
    }
}
