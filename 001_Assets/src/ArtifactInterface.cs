/*
 * Shows artifact assembly, where each CheckForPieces call lights the next of four part objects
 * with a beam effect. The fourth call also runs the welding effects and swaps the parts for the
 * full artifact after 0.2 seconds. When the first welding finishes, it resets the count and plays
 * the deck-opening animations. Calls arriving after the fourth are queued and replayed by Update
 * once that reset has happened. Effect lists are chosen by whether the active scene is named
 * "Baloon", and on level load the shown parts are restored from the saved artifact item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ArtifactInterface : MonoBehaviour
{
	[SerializeField] private List<GameObject> partsOn;
	[SerializeField] private GameObject window;
	[SerializeField] private GameObject startInterface;
	[SerializeField] private GameObject baloonInterface;
	public GameObject fullArtifact;
	[SerializeField] private Animator boardArtifact;
	[SerializeField] private Animator coverArtifact;
	[SerializeField] private Animator deckArtifact;
	[SerializeField] private Image currentDeck;

	[Space]
	[Header("Effects")]
	[SerializeField] private List<ParticlesController> beam;
	[SerializeField] private List<ParticlesController> weldings;
	[SerializeField] private List<ParticlesController> beamInBaloon;
	[SerializeField] private List<ParticlesController> weldingsInBaloon;

	private const string DECK_PATH = "image/decks/";
	private const string SCENE_BALOON = "Baloon";
	private const string ARTIFACT_PART = "Artefact_4_";
	private static readonly int Collect = Animator.StringToHash("Collect");

	private readonly List<Action> listCallbacks = new List<Action>();
	public int partsCount = 0;

	private List<ParticlesController> Beam =>
		SceneManager.GetActiveScene().name == SCENE_BALOON ? beamInBaloon : beam;

	private List<ParticlesController> Weldings =>
		SceneManager.GetActiveScene().name == SCENE_BALOON ? weldingsInBaloon : weldings;

	/// <summary>
	/// Queued extra-piece callbacks run only once partsCount is reset to 0, each incrementing the count
	/// before lighting its piece.
	/// </summary>
	private void Update()
	{
		if (partsCount == 0 && listCallbacks.Count != 0)
		{
			foreach (var item in listCallbacks)
			{
				item();
			}

			listCallbacks.Clear();
		}
	}

	public void Show(bool state)
	{
		window.SetActive(state);
	}

	public void CheckForPieces()
	{
		if (QuestController.Instance == null || SaveController.Instance.GetGameDataFromSave == null || !gameObject.activeSelf)
			return;
		partsCount++;

		// Example: a sixth call made before the reset queues a second callback; after OpenDeck
		// sets the count to 0 both run in order, raising it to 1 and 2 and lighting parts 0 and 1.
		if (partsCount > 4)
		{
			listCallbacks.Add(() =>
			{
				partsCount += 1;
				partsOn[partsCount - 1].SetActive(true);
				BeamActivated();
			});
			return;
		}


		if (partsCount == 4)
		{
			for (var i = 0; i < Weldings.Count; i++)
			{
				// Only the first welding is given OpenDeck, so the reset and the deck animations
				// are tied to that one effect.
				if (i == 0)
					Weldings[i].PlayParticle(OpenDeck);
				else
					Weldings[i].PlayParticle();
			}
			Invoke(nameof(CollectArtifact), 0.2f);
		}
		AudioManager.instance.Play("Artifact Assemble");
		BeamActivated();

		// partsCount is 1 to 4 here, so index partsCount - 1 is the part just collected.
		partsOn[partsCount - 1].SetActive(true);
	}

	private void BeamActivated()
	{
		Beam[partsCount - 1].PlayParticle();
	}

	private void CollectArtifact()
	{
		fullArtifact.SetActive(true);

		foreach (var part in partsOn)
		{
			part.SetActive(false);
		}
	}

	private void OpenDeck()
	{
		partsCount = 0;

		boardArtifact.SetBool(Collect, true);
		coverArtifact.SetBool(Collect, true);
		deckArtifact.SetBool(Collect, true);

		// When the deck's collect animation reports back, the full artifact is hidden and the card
		// counter is refreshed.
		deckArtifact.GetComponent<AnimationCollectController>().callback = () =>
		{
			fullArtifact.SetActive(false);
			CardsViewController.Instance.CardsButtonCounter.CheckUnListenCard(false);
		};
	}

	public void LoadDeck(string tag)
	{
		currentDeck.sprite = Resources.Load<Sprite>($"{DECK_PATH}{tag}");
	}

	public void CheckPartsArtifactOnStart(int stage)
	{
		if (!startInterface.activeInHierarchy && !baloonInterface.activeSelf)
		{
			return;
		}
		partsOn.ForEach(part => part.SetActive(false));

		var artifact = SaveController.Instance.ItemsAtLevel.Find(item => item._id.Equals("Artifact"));
		if (artifact == null)
		{
			Debug.LogError("Can't restore artifact count");
			partsCount = 4;
		}

		else partsCount = 4 - artifact.version;

		for (var i = 0; i < partsCount; i++)
		{
			partsOn[i].SetActive(true);
			if (partsCount < 4)
			{
				QuestController.Instance.CollectRandomPartOfArtifact();
			}
		}
	}

	IEnumerator Start()
	{
		// Both subscriptions are made in the wait's callback rather than at once; OnDestroy
		// removes both.
		yield return new CustomWaitForSecondsRealtime(0.2f, () =>
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
			LevelController.OnLevelLoaded += CheckPartsArtifactOnStart;
		});
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		baloonInterface.SetActive(SceneManager.GetActiveScene().name == SCENE_BALOON);
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		LevelController.OnLevelLoaded -= CheckPartsArtifactOnStart;
	}
}
