/*
 * Scene handlers for a lab puzzle; each public method sets animator parameters or object
 * visibility. The lever toggles the centrifuge and whether its card button can be pressed. The
 * card moves from the centrifuge to an animated fake copy and then into the hole. OpenGun sets
 * hatchOpened, which decides whether both artefact-loading animations get the Success or the Fail
 * trigger. It must therefore run before them for them to succeed. The two Norlalin speech lines
 * run in sequence, and the microphone is lowered after the second ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class NorlalinGunController : MonoBehaviour
{
    [SerializeField]
    private NPC norlalinNPC;

    [Space]
    [Header("Для анимации рычага и центрифуги")]
    [SerializeField]
    private Animator leverAnimator;
    [SerializeField]
    private Animator centrifugeAnimator;
    /// <summary>
    /// Starts down. Each PullTheLever flips it and passes the new value to CentrifugeUp, so the
    /// centrifuge and its card button follow the lever.
    /// </summary>
    private bool leverUp = false;
    [SerializeField]
    private Button centrifugeCardButton;
      
    [Space]
    [Header("Для анимации карточки")]
    [SerializeField]
    private GameObject cardOnCentrifuge;
    [SerializeField]
    private GameObject fakeCard;
    [SerializeField]
    private Animator fakeCardAnimator;
    [SerializeField]
    private GameObject cardInHole;

    [Space]
    [Header("Для анимации пушки")]
    [SerializeField]
    private Animator gunHatchAnimator;
    [SerializeField]
    private GameObject lockImage;
    /// <summary>
    /// Set only by OpenGun and never reset by this class; both artefact animation methods read it.
    /// </summary>
    private bool hatchOpened = false;

    [Space]
    [Header("Для дверей и артефактов")]
    [SerializeField]
    private Animator leftDoorClosedAnimator;
    [SerializeField]
    private Animator leftDoorOpenedAnimator;
    /// <summary>
    /// Both door animators get the same OpenClose value, so the closed and opened door objects stay
    /// in step.
    /// </summary>
    private bool doorOpened = false;

    [SerializeField]
    private GameObject artefact;
    [SerializeField]
    private Animator artefactAnimator;

    [Header("-Пустой артефакт")]
    [SerializeField]
    private GameObject artifactFakeLoad;
    [SerializeField]
    private Animator artifactFakeLoadAnimator;

    [SerializeField]
    private GameObject artifactFloorLoad;
    [SerializeField]
    private Animator artifactFloorLoadAnimator;

    [Space]
    [Header("Микрофон")]
    [SerializeField]
    private Animator micAnimator;

    public void PullTheLever()
    {
        leverUp = !leverUp;
        leverAnimator.SetBool("LeverUp", leverUp);

        CentrifugeUp(leverUp);
    }

    public void CentrifugeUp(bool centrifugeUp)
    {
        centrifugeCardButton.interactable = centrifugeUp;

        centrifugeAnimator.SetBool("CentrifugeUp", centrifugeUp);
    }

    public void LaunchCard()
    {
        // The real card is hidden and the fake copy shown with its animator enabled.
        // CardInHoleActivate later hides the fake and shows the card in the hole.
        cardOnCentrifuge.SetActive(false);

        fakeCard.SetActive(true);
        fakeCardAnimator.enabled = true;
    }

    public void CardInHoleActivate()
    {
        fakeCard.SetActive(false);
        fakeCardAnimator.enabled = false;

        cardInHole.SetActive(true);
    }

    public void OpenGun()
    {
        gunHatchAnimator.SetTrigger("Open");

        lockImage.SetActive(false);
        hatchOpened = true;
    }

    public void OpenCloseLeftDoor()
    {
        doorOpened = !doorOpened;

        leftDoorClosedAnimator.SetBool("OpenClose", doorOpened);
        leftDoorOpenedAnimator.SetBool("OpenClose", doorOpened);
    }
    
    public void TouchWiredArtifact()
    {
        artefactAnimator.SetTrigger("Touch");
    }

    public void AnimateFakeEmptyArtefact()
    {
        // Only this fake-load path hides the wired artefact; AnimateEmptyArtefact triggers its own
        // animator without touching it.
        artefact.SetActive(false);

        artifactFakeLoad.SetActive(true);

        if (hatchOpened)
        {
            artifactFakeLoadAnimator.SetTrigger("Success"); 
        }   
        else
        {
            artifactFakeLoadAnimator.SetTrigger("Fail");
        }
    }

    public void AnimateEmptyArtefact()
    {      
        if (hatchOpened)
        {
            artifactFloorLoadAnimator.SetTrigger("Success");
        }
        else
        {
            artifactFloorLoadAnimator.SetTrigger("Fail");
        }
    }

    public void MicrophoneUp()
    {
        micAnimator.SetBool("Up", true);
    }

    public void MicrophoneDown()
    {
        micAnimator.SetBool("Up", false);
    }

    public void NorlalinStartRecord()
    {
        norlalinNPC.ShutUp();
        // Any current speech is stopped first. When this line finishes, the callback chains to
        // NorlalinCheckRecord, whose line lowers the microphone when it completes. The
        // fullListening argument is ignored in both.
        norlalinNPC.Say("maincontrol_speech_283", fullListening => { NorlalinCheckRecord(); });
    }

    public void NorlalinCheckRecord()
    {
        norlalinNPC.Say("maincontrol_speech_285", fullListening => { MicrophoneDown(); });
    }
}
