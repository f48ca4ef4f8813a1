/*
 * Keeps a card counter badge in step with the save's unlistened cards, refreshing after
 * QuestController's scene check on enable and on every scene load while enabled. The count is
 * shown at once and the Collect animation starts; when its controller runs the callback, the badge
 * hides if nothing was left and the button particles play or stop depending on whether unlistened
 * cards remain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UnListenCardCounter : MonoBehaviour {
    [SerializeField] private GameObject counterCard;
    [SerializeField] private Text quantity;
    [SerializeField] private List<ParticlesController> buttonCardsEffects;
    [SerializeField] private Animator counterAnimator;

    private void OnEnable() {
        QuestController.Instance.CheckCurrentSceneAndExecute(() => {
            CheckUnListenCard();
        });
        SceneManager.sceneLoaded += OnSceneLoad;
    }

    public void OnDisable() {
        SceneManager.sceneLoaded -= OnSceneLoad;
    }

    public void CheckUnListenCard(bool exitCardsMenu = false) {
        var unListenFacts = SaveController.Instance.AllUnListenCard();
        // exitCardsMenu keeps the badge visible even at zero, until the callback hides it.
        counterCard.SetActive(exitCardsMenu || unListenFacts.Count != 0);
        counterAnimator.SetBool("Collect", true);
        counterAnimator.GetComponent<AnimationCollectController>().callback = () => {
            // Uses the count captured when the check ran, while ParticleControl reads the save
            // again.
            if (unListenFacts.Count == 0) counterCard.SetActive(false);
            ParticleControl();
        };
        quantity.text = unListenFacts.Count.ToString();
    }

    public void ParticleControl() {
        if (SaveController.Instance.AllUnListenCard().Count > 0) {
            foreach (var particle in buttonCardsEffects) {
                particle.PlayParticle();
            }
        }
        else {
            foreach (var particle in buttonCardsEffects) {
                particle.StopParticle();
            }
        }
    }

    public void OnSceneLoad(Scene scene, LoadSceneMode loadMode)
    {
        CheckUnListenCard();
        ParticleControl();
    }
}
