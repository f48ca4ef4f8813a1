/*
 * Tracks an egg through unhiding, heating, exploding and recovery. UnhideEgg activates it once,
 * and StartHeating and EndHeating play the heating animation forward or in reverse. ChangeHeat
 * flips whether the heat was enough. EndHeating with enough heat completes a "Failable" quest held
 * by the Norlalin NPC, and Explode fails it. RecoverEgg clears activated and exploded so that the
 * cycle can start again.
 */
using UnityEngine;
using UnityEngine.UI;

public class EggOnHolder : MonoBehaviour
{
    [SerializeField]
    private Item eggItem;

    [SerializeField]
    private Animator eggAnimator;
    [SerializeField]
    private GameObject egg;

    public Button eggButton;
    [SerializeField]
    private Item eggButtonItem;
    public bool activated;

    [Space]
    [SerializeField]
    private NPC norlalinNPC;
    private bool exploded = false;

    private bool enoughHeat = false;

    public void UnhideEgg()
    {
        if (!activated)
        {
            eggAnimator.SetTrigger("Unhide");

            activated = true;

            eggButtonItem.activationStatus = true;

            eggButton.interactable = false;
        }
    }

    public void StartHeating()
    {
        if (exploded || !activated) { return; }

        eggItem.Touch();

        // The product is negative only once normalizedTime has dropped below zero after reverse
        // playback at Speed -1. In that case the heating clip is restarted from its beginning.
        if (eggAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.length * eggAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0)
        {
            eggAnimator.Play("Heating Animation", 0, 0);
        }

        eggAnimator.SetBool("Heating", true);
        eggAnimator.SetFloat("Speed", 1f);
    }

    public void EndHeating()
    {
        if (!activated)
            return;

        eggAnimator.SetBool("Heating", false);

        // "Heating" is cleared even after an explosion, but the reverse playback and the quest
        // check are skipped.
        if (exploded) return;

        eggAnimator.SetFloat("Speed", -1f);

        if (enoughHeat && norlalinNPC.Quest.Data.type == "Failable")
        {
            norlalinNPC.Quest.Complete();
        }
    }

    public void Explode()
    {
        exploded = true;

        egg.SetActive(false);
        eggAnimator.SetTrigger("Explode");

        if (norlalinNPC.Quest != null)
        {
            if (norlalinNPC.Quest.Data.type == "Failable")
                norlalinNPC.Quest.Fail();
        }
    }

    public void ChangeHeat()
    {
        // Each call toggles the flag, so two calls return it to its earlier value.
        enoughHeat = !enoughHeat;
        Debug.Log("Heat is enought = " + enoughHeat);
    }

    public void RecoverEgg()
    {
        activated = false;
        eggButton.interactable = true;

        eggAnimator.ResetTrigger("Explode");
        egg.SetActive(true);
        exploded = false;
    }
}
