/*
 * Offers a picker of custom sounds. Start pairs the inspector clips and sprites by index and wraps
 * each pair, together with the shared audioSource, as CustomSoundData; assigning DataElements then
 * instantiates one taskPrefab per entry under parentList. Every frame, Update keeps the opening
 * button in step with playback, forcing its default sprite and disabling it while the NPC, the
 * speech cache or the robot source is playing. ChangeButtonSprite lets an item show its sprite on
 * the button, and it also hides the sound list window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Naurasha
{
    public class CustomSoundView : ScrollTaskListView
    {
        [SerializeField] List<AudioClip> clips;
        [SerializeField] List<Sprite> sprites;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private AudioSource robotAudioSource;
        [SerializeField] private Button button;
        [SerializeField] private Sprite defaultSprite;
        [SerializeField] private Window soundList;
        [SerializeField] private GameObject parentList;
        
        /// <summary>
        /// Set by the first instance to wake; any later one destroys its GameObject.
        /// </summary>
        public static CustomSoundView Instance { get; private set; }
        private readonly Dictionary<AudioClip, Sprite> soundData = new Dictionary<AudioClip, Sprite>();

        public bool MainSourcePlaying => QuestController.GetNPC("naurasha_school").IsTalkingNow || SpeechCashe.speechCashe.PlayingClip.Item1
                                         || robotAudioSource.isPlaying;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void ChangeButtonSprite(Sprite sprite)
        {
            soundList.Hide();
            if (sprite == null)
            {
                button.image.sprite = defaultSprite;
                return;
            }
            
            button.image.sprite = sprite;
        }
        private void Start()
        {
            // A count mismatch is only logged. The loop still walks clips and indexes sprites with
            // the same i, and a repeated clip makes Dictionary.Add throw.
            if (clips.Count != sprites.Count)
            {
                Debug.Log("Not initialization custom_sound_view, clipsCount != spritesCount");
            }
            for (var i = 0; i < clips.Count; i++)
            {
                soundData.Add(clips[i], sprites[i]);
            }

            DataElements = soundData.Select(item => new CustomSoundGUI.CustomSoundData
                {
                    clip = item.Key,
                    audioSource = audioSource,
                    sprite = item.Value
                }).Cast<object>().ToList();
        }
        
        private void Update()
        {
            // The sprite falls back to the default either when another source takes over or when
            // this source has stopped, so a finished clip leaves no item icon on the button.
            if (MainSourcePlaying || (!audioSource.isPlaying && button.image.sprite != defaultSprite))
            {
                button.image.sprite = defaultSprite;
            }

            if (MainSourcePlaying)
            {
                audioSource.Stop();
                button.interactable = false;
                return;
            }

            if (!button.interactable)
            {
                button.interactable = true;
            }
        }

        /// <summary>
        /// Unlike the ScrollTaskListView setter, this one does not destroy earlier items, so each
        /// assignment adds a new set under parentList.
        /// </summary>
        public override List<object> DataElements
        {
            get => _dataElements;
            set
            {
                _dataElements = value;
                        
                foreach (var task in _dataElements)
                {
                    var taskObj = Instantiate(taskPrefab, parentList.transform);
                    taskObj.GetComponent<CustomSoundGUI>().SetData(task);
                }
            }
        }
    }
}
