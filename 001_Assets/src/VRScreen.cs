/*
 * Lets the player cycle through laboratory objects, showing one at a time, and enter the mission
 * scene tied to the shown one. The index wraps in both directions. Each change caches that
 * laboratory's child sprite renderers, which LateUpdate tints white or grey depending on whether
 * checkActive is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[Serializable]
public class LaboratoryMission
{
	public GameObject Laboratory;
	public MissionBox.Mission Mission;
}

public class VRScreen : MonoBehaviour
{ 
    public void PressNext()
    {
	    currentLaboratory++;
	    // With three laboratories, Next from index 2 wraps to 0, and Prev from 0 wraps to 2.
	    if (currentLaboratory > laboratoryMissions.Length - 1)
	    {
		    currentLaboratory = 0;
	    }
	    ShowLaboratory();
	    AudioManager.instance.Play("VR click");
	    renderers = laboratoryMissions[currentLaboratory].Laboratory.GetComponentsInChildren<SpriteRenderer>();
    }

    public void PressPrev()
    {
           
	    currentLaboratory--;
	    if (currentLaboratory < 0)
	    {
		    currentLaboratory = laboratoryMissions.Length-1;
	    }
	    ShowLaboratory();
	    AudioManager.instance.Play("VR click");
	    renderers = laboratoryMissions[currentLaboratory].Laboratory.GetComponentsInChildren<SpriteRenderer>();
    }

    private void ShowLaboratory()
    {
	    foreach (var laboratory in laboratoryMissions)
	    {
		    laboratory.Laboratory.SetActive(false);
	    }
	    laboratoryMissions[currentLaboratory].Laboratory.SetActive(true);
    }

    public void PressGoToLaboratory()
    { 
	    // The loading screen is shown before the checks, and the mission enum's name is used as
	    // the scene name.
	    SceneLoadController.Instance.Show(true);
	    if (GameMainControl.gameMainControl != null)
	    {
		    if (!CardsViewBase.Instance.cardsWindowIsShowed)
		    {
			    ObolochkaMainControl.instance.SetSceneForExitFromLabs();
			    QuestController.ShutUpEveryoneNPC();
			    AudioManager.instance.Play("Lab Enter");
			    ObolochkaMainControl.instance.LoadScene(laboratoryMissions[currentLaboratory].Mission.ToString());
		    }
	    }
	    else
	    {
		    Debug.LogWarning("maincontrol == null");
	    }
    }

    private void OnMouseOver()
    {
	    // A left click over this object's collider fires the button only when no pause, reward or
	    // quest input window blocks it. wasClicked is private and only ever set to true, so this
	    // fires at most once per component.
	    if (Input.GetMouseButtonDown(0) && !PauseController.instance.isPaused &&
	        !Rewards.Instance.rewardFlag && !QuestGUI.Instance.InputWindowShowed
	        && goToLab.IsActive() && !wasClicked)
	    {
		    wasClicked = true;
	            goToLab.onClick.Invoke();
	    }
    }

    private void Awake()
    {
	    // currentLaboratory starts at 0, so the first laboratory's renderers are cached before any
	    // press.
	    renderers = laboratoryMissions[currentLaboratory].Laboratory.GetComponentsInChildren<SpriteRenderer>();
    }

    void LateUpdate() {
	    if (checkActive == null) {
		    return;
	    }

	    if (checkActive.activeSelf) {
		    foreach (var renderer in renderers) {
			    renderer.color = new Color32(255, 255, 255, 255);
		    }
	    } else {
		    foreach (var renderer in renderers) {
			    // When checkActive is inactive, sprites are dimmed to 92/255 grey at full opacity.
			    renderer.color = new Color32(92, 92, 92, 255);
		    }
	    }
    }
    
    #region variables

    [SerializeField] private LaboratoryMission[] laboratoryMissions;
    [SerializeField] private Button goToLab;
    private bool wasClicked;
    private SpriteRenderer[] renderers;
    private int currentLaboratory;

    [Space] 
    [Header("УДАЛИТЬ КОСТЫЛЬ")] [SerializeField] private GameObject checkActive;
    #endregion
}
