/*
 * Pairs each serialized clip with the sprite at the same index and builds one CustomSoundGUI item
 * per pair under parentList. It then keeps the sound button in step with playback. Awake keeps the
 * first instance as the singleton and destroys any later copy. Every frame, Update puts the
 * default sprite back once the local source falls silent or any main speech source is busy. While
 * main speech plays, it also stops the local source and disables the button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CustomSoundView : ScrollTaskListView
{
    private readonly Dictionary<AudioClip, Sprite> soundData =
        new Dictionary<AudioClip, Sprite>();

    #region Singletone

        public static CustomSoundView Instance { get; private set; }

    #endregion

    #region Serialized data

        [SerializeField] private List<AudioClip> clips;
        [SerializeField] private List<Sprite> sprites;
        [SerializeField] private AudioSource mainAudioSource;
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private Button button;
        [SerializeField] private Sprite defaultSprite;
        [SerializeField] private Window soundList;
        [SerializeField] private GameObject parentList;
    #endregion

    /// <summary>
    /// True when any of four sources is busy: the main audio source, Boy talking, the speech cache
    /// playing, or the robot's animator being active.
    /// </summary>
    public bool MainSourcePlaying
    {
        get
        {
            return mainAudioSource.isPlaying || Boy.boy.IsTalk || SpeechCashe.speechCashe.IsPlaying || SoundRobot.Instance.AnimatorActiveSelf;
        }
    }
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// The sound list is hidden before the sprite changes; a null sprite restores defaultSprite.
    /// </summary>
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
        // A count mismatch is only logged. The loop still walks clips and reads sprites[i] by the
        // same index, so every clip needs a sprite at its position. Each clip must be distinct,
        // because Dictionary.Add rejects duplicate keys.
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
    

    void Update()
    {
        //Check if your main source is playing (MainSourcePlaying) and then set the defaultSprite in spite of audioSource.isPlaying
        if (MainSourcePlaying || (!audioSource.isPlaying && button.image.sprite != defaultSprite))
        {
            button.image.sprite = defaultSprite;
        }

        // While main speech plays, the local source is stopped and the button disabled on every
        // frame. The button is enabled again on the first frame nothing is playing.
        if (MainSourcePlaying)
        {
            audioSource.Stop();
            button.interactable = false;
        }
        else
        {
            if (button.interactable == false)
            {
                button.interactable = true;
            }
        }
    }


    /// <summary>
    /// Items from an earlier assignment are not removed, so each assignment appends a new set of
    /// items under parentList.
    /// </summary>
    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            _dataElements = value;

            foreach (var task in _dataElements)
            {
                var item = Instantiate(taskPrefab, parentList.transform);
                item.GetComponent<CustomSoundGUI>().SetData(task);
               
            }
        }
    }
}
