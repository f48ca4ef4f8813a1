/*
 * Reward variant that also scatters artifact parts. Show collects each reward item containing the
 * artifact prefix. CloseReward hands each one to the scene's PartsOfArtifactController, which
 * picks a free part and calls ActivateComets to fly a comet there. When a scene loads, it looks up
 * the new scene's controller and at once saves the pieces of any comets still in flight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RewardsWithScatteringOfArtifact : Rewards
{
    [SerializeField] private List<GameObject> comets;
    /// <summary>
    /// The cast yields null when Instance holds a plain Rewards.
    /// </summary>
    public static RewardsWithScatteringOfArtifact instance => Instance as RewardsWithScatteringOfArtifact;
    private readonly List<string> idSPartsOfArtefacts = new List<string>();
    private PartsOfArtifactController partsOfArtifactController;
    private const string ARTIFACT_PART = "Artefact_4_";
    
    void Start()
    {
        // This replaces the instance set in the base Awake with this object.
        Instance = this;
        partsOfArtifactController = FindObjectOfType<PartsOfArtifactController>();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (partsOfArtifactController != null)
        {
            Destroy(partsOfArtifactController);
        }
        partsOfArtifactController = FindObjectOfType<PartsOfArtifactController>();
        FastMoveToFinishComets();
    }

    private void SetIdSList(List<QuestData.Reward> rewards)
    {
        foreach (QuestData.Reward reward in rewards)
        {
            if (reward.item.Contains(ARTIFACT_PART))
            {
                // Duplicate items are each added, so each one scatters a separate part.
                idSPartsOfArtefacts.Add(reward.item);
            }
        }
    }

    public override void Show(ref List<QuestData.Reward> rewards, Action callBack, EnergyRewardType energyRewardType = EnergyRewardType.None)
    {
        SetIdSList(rewards);
        base.Show(ref rewards, callBack, energyRewardType);
    }

    public override void CloseReward()
    {
        foreach (var id in idSPartsOfArtefacts)
        {
            // Scattering runs before the base close, and the list is cleared afterwards so each id
            // is scattered only once.
            partsOfArtifactController.ScatteringArtifact(id);
        }
        base.CloseReward();
        idSPartsOfArtefacts.Clear();
    }
    
    /// <summary>
    /// Uses the first inactive comet. If every comet is active, the first active one saves its piece
    /// at once and is reused.
    /// </summary>
    public void ActivateComets(Vector3 target, GameObject obj, string id, int currentIndex, string scene)
    {
        var comet = comets.Find(comet1 => !comet1.activeSelf);
        if (comet == null)
        {
            comet = comets.Find(comet1 => comet1.activeSelf);
            comet.GetComponent<AnimationMoveComet>().SavePartOfArtifactData();
            comet.SetActive(false);
        }
        var animData = comet.GetComponent<AnimationMoveComet>();
            
        // The target is the chosen part's world position, and the data tells the comet which part
        // to reveal and how to report it.
        animData.target = target;
        animData.data = new AnimationMoveComet.AfterMotionData(obj, id, currentIndex, scene);
        comet.SetActive(true);
    }


    public void ChangeCometsStart(Vector3 newPosition, int countOfComets)
    {
        // The point is converted into the local space of the first comet and applied as the local
        // position of the first countOfComets comets. A count larger than the list throws.
        var localPosition = comets[0].transform.InverseTransformPoint(newPosition);
        for (var i = 0; i < countOfComets; i++)
        {
            comets[i].GetComponent<AnimationObjects>().ChangePosition(localPosition);
        }
    }
    

    private void FastMoveToFinishComets()
    {
        // Active comets are the ones still flying, and each records its piece without the arrival
        // visuals.
        var cometsForArtifact = comets.FindAll(comet => comet.activeSelf);
        if (cometsForArtifact.Count == 0)
        {
            return;
        }

        foreach (var comet in cometsForArtifact)
        {
            var article = comet.GetComponent<AnimationMoveComet>();
            article.SavePartOfArtifactData();
        }
    }
}
