/*
 * Shows quest and energy rewards and runs the caller's callback when they finish. Show routes a
 * reward list one of three ways. Energy rewards with a reward type shake an energy object that
 * bursts into comets. A reward whose item contains "Card" shows its fact, or becomes 30 energy if
 * the card is already owned. Any other rewards fill item boxes in a window. Closing the window,
 * closing the fact reward or the comets all arriving leads to CallBack, which runs the pending
 * callbacks and raises OnEndRewardAnim with the energy total. While a callback is pending,
 * EnergyRewardShow queues behind it, and pausing the application runs the pending callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Unity.VectorGraphics;
using Debug = UnityEngine.Debug;

public class Rewards : MonoBehaviour
{
    /// <summary>
    /// Both events start with empty handlers, so Invoke needs no null check.
    /// </summary>
    public event Action ShowReward = () => {};
    public event Action<int> OnEndRewardAnim = (a) => {};
    
    [SerializeField] private GameObject[] rewardBoxes;
    [SerializeField] private Image[] images;
    [SerializeField] private GameObject window;

    [Header("EnergyReward")]
    [SerializeField] private List<EnergyRewardData> energyRewards;
    [SerializeField] private List<GameObject> energyComets;
    /// <summary>
    /// One offset is drawn at random for each comet, spreading the comets horizontally around
    /// targetForComets.
    /// </summary>
    private readonly List<float> cometsOffsetX = new List<float>() { 0.2f, 0.4f, 0.6f, -0.2f, -0.4f, -0.6f, -0.8f, -1f};

    [Header("FactReward")]
    [SerializeField] private GameObject factRewardWindow;
    [SerializeField] private GameObject findFactWindow;
    
    [SerializeField] private Text startQuestText;
    [SerializeField] private SVGImage factImageReward;
    [SerializeField] private SVGImage factImageQuest;
    [SerializeField] private DeckImage findFactDeck;

    /// <summary>
    /// Multicast chain in which each Show adds a wrapper that invokes its callback and then removes
    /// itself. A non-null chain means a reward is still pending.
    /// </summary>
    private Action _callBack;
    
    private const string PREFIX = "image/items/";
    private const string PREFIX_DECK = "image/decks/";
    
    public const string FACT_REWARD_DELIMITER = ":";
    public const string ENERGY = "energy";
    public const int REWARD_DELAY_BEFORE_CLOSE = 3000;
    
    
    private List<QuestData.Reward> currentRewards;
    
    static readonly int Shake = Animator.StringToHash("shake");
    
    public bool rewardFlag;

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // When the application goes to the background, all pending reward callbacks run, and
            // each wrapper removes itself as it runs.
            _callBack?.Invoke();
        }
    }
    
    public static Rewards Instance;

    public Stopwatch _time;

    protected virtual void Awake()
    {
        Instance = this;
    }

    private Vector3 targetForComets;
    public virtual void SetCometsTarget(Vector3 newTarget)
    {
        targetForComets = newTarget;
    }
    
    private void SetRandomCometsTarget(GameObject energyReward)
    {
        foreach (var comet in energyComets)
        {
            // y is taken from the target unchanged, and z is 0 because the two-argument
            // constructor is used.
            var offset = new Vector3(targetForComets.x + cometsOffsetX.GetRandomElement(), targetForComets.y);
            var animData = comet.GetComponent<AnimationObjects>();
            // Setting the start before the comet is activated makes Start keep the energy object's
            // position instead of the comet's own.
            animData.SetStartPosition(energyReward.transform.position);
            animData.SetTarget(offset);
        }
    }

    public bool ConsumeEnergy(int amountEnergy)
    {
        // The UI gets the negative amount only when the save controller accepted the consumption.
        if (!SaveController.Instance.ConsumeEnergy(amountEnergy))
        {
            return false;
        }
        UpdateUI(-amountEnergy);
        return true;
    }

    public void AddEnergyWhitoutAnimations(int amount)
    {
        SaveController.Instance.AddEnergy(amount);
        UpdateUI(amount);
    }

    public void UpdateUI(int amountEnergy)
    {
        OnEndRewardAnim.Invoke(amountEnergy);
    }

    public virtual void EnergyRewardShow(int energyQuantity, EnergyRewardType energyRewardType)
    {
        // The delegate is declared before it is assigned, so the lambda can remove itself from
        // _callBack.
        Action showEnergyReward = null;
        showEnergyReward = () =>
        {
            var rewards = new List<QuestData.Reward>()
            {
                new QuestData.Reward()
                {
                    item = ENERGY,
                    quantity = energyQuantity,
                    score = 5
                }
            };

            Show(ref rewards, () =>
            {
                // The energy is saved only when the reward's callback runs, not when it is shown.
                SaveController.Instance.AddEnergy(energyQuantity);
            }, energyRewardType);
            _callBack -= showEnergyReward;
        };

        // While another reward is pending, this one is chained onto its callbacks and shown when
        // they run.
        if (_callBack != null)
        {
            _callBack += showEnergyReward;
            return;
        }
        showEnergyReward();
    }

    public void EnergyRewardForForgottenCard(string cardId)
    {
        EnergyRewardShow(5, EnergyRewardType.OtherSources);
        // The reported balance is the current energy plus 5, because the energy itself is added
        // later by the Show callback.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ReceiveEnergy, ManagerEnergy.Card.ToString(),
            new EnergyEventDetails(EnergyEventDetails.EnergyOccasion.ListenForgottenCard, cardId, 5,
                SaveController.Instance.Energy + 5));
    }

    protected string GetFactPicturePath(string pictureId)
    {
        return "image/facts/" + pictureId;
    }

    public virtual void FactRewardShow(Fact fact)
    {
        factRewardWindow.SetActive(true);
        PictureRepository.Instance.TryGetAndPut(fact.image, GetFactPicturePath(fact.image), cachedPicture =>
        {
            factImageReward.sprite = cachedPicture.sprite;
        }, factImageReward);
    }
    
    public virtual void FindFactShow(Fact fact, string questText)
    {
        startQuestText.text = questText;
        findFactWindow.SetActive(true);
        // The deck image uses the first fact tag that matches a theme in the saved progress, and
        // otherwise falls back to the first tag.
        var tag = fact.tags.FirstOrDefault(tag => SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme => theme.itemId == tag));
        findFactDeck.SetImage(string.IsNullOrEmpty(tag) ? fact.tags[0] : tag);
        PictureRepository.Instance.TryGetAndPut(fact.image, GetFactPicturePath(fact.image), cachedPicture =>
        {
            factImageQuest.sprite = cachedPicture.sprite;
        }, factImageQuest);
    }

    public virtual void Show(ref List<QuestData.Reward> rewards, Action callBack, EnergyRewardType energyRewardType = EnergyRewardType.None)
    {
        // Close sets _time back to null, so a non-null value means a reward window is open or
        // pending.
        _time = Stopwatch.StartNew();
        ShowReward.Invoke();
        rewardFlag = true;
        Action onCallBack = null;
        onCallBack = () =>
        {
            callBack?.Invoke();
            _callBack -= onCallBack;
        };
        _callBack += onCallBack;
        // A copy is kept so that CallBack sums the energy of this reward. The ref parameter lets
        // the card branch replace the caller's list.
        currentRewards = new List<QuestData.Reward>(rewards);
        
        // The energy animation runs only when a reward type is given; energy rewards with None
        // fall through to the card and window paths.
        if (rewards.Exists(reward => reward.item == ENERGY) && energyRewardType != EnergyRewardType.None)
        {
            // While a fact is shown, the energy animation is skipped and the callbacks run at
            // once.
            if (!FactGUI.Instance.FactShowed)
            {
                var rewardData = energyRewards.Find(reward => reward.energyRewardType == energyRewardType);
                if (!rewardData.energyReward.activeSelf)
                {
                    var reward = rewardData.energyReward;
                    reward.transform.position = new Vector3(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(3f, -3f));
                    reward.SetActive(true);
                    EnergyRewardClose(rewardData);
                    return;
                }
            }
            else
            {
                CallBack();
            }

            return;
        }
        
        // Only the first matching reward is handled. Its item is split on ":", and the second
        // piece is taken as the card id.
        var index = rewards.FindIndex(reward => reward.item.Contains("Card"));
        


        if (index > -1)
        {
            var factCard = FactsController.Instance.GetFactCardById(rewards[index].item.Split(Convert.ToChar(FACT_REWARD_DELIMITER))[1]);
            if (factCard != null)
            {
                // An already owned card is turned into a 30-energy reward with the ForQuest
                // animation, and the caller's list is replaced through ref.
                if (SaveController.Instance.GameDataContainer.GetCard(factCard._id) != null)
                {
                    rewards = new List<QuestData.Reward>()
                    {
                        new QuestData.Reward()
                        {
                            item = ENERGY,
                            quantity = 30
                        }
                    };
                    currentRewards = rewards;
                    var rewardData = energyRewards.Find(reward => reward.energyRewardType == EnergyRewardType.ForQuest);
                    var reward = rewardData.energyReward;
                    reward.transform.position = new Vector3(UnityEngine.Random.Range(-6f, 6f), UnityEngine.Random.Range(3f, -3f));
                    reward.SetActive(true);
                    EnergyRewardClose(rewardData);
                }
                else
                {
                    FactRewardShow(factCard);
                }
            }
            else
            {
                CallBack();
            }

            return;
        }

        window.SetActive(true);
        for (var i = 0; i < rewards.Count; i++)
        {
            // Items already in the save are skipped, except "book". Boxes and images are indexed
            // by reward position, so both arrays need at least as many entries as rewards.
            if (SaveController.Instance.CheckThingInSave(rewards[i].item) &&
                rewards[i].item != "book") continue;
            rewardBoxes[i].SetActive(true);
            StartCoroutine(LoadImage(rewards[i].item, images[i]));
        }
        
        // In these cases the window closes itself after REWARD_DELAY_BEFORE_CLOSE (3000 ms),
        // without the player closing it.
        if (VersionController.Instance.Build == Build.Taldania || LevelController.isArcade)
        {
            Close(true);
        }
    }

    private IEnumerator LoadImage(string id, Image image)
    {
        ResourceRequest request = Resources.LoadAsync<Sprite>(PREFIX + id);
        yield return new CustomWaitForBoolean(()=>!request.isDone, () =>
        {
            image.sprite = request.asset as Sprite;
            image.preserveAspect = true;
        });
    }
    

    public virtual void CloseReward()
    {
        Close();
    }

    public void CloseFactReward()
    {
        factRewardWindow.SetActive(false);
        CallBack();
        rewardFlag = false;
    }

    public void CloseFindFact()
    {
        findFactWindow.SetActive(false);
    }

    protected virtual async void Close(bool withDelay = false)
    {
        // The wait is 3000 ms when delayed and 100 ms otherwise.
        await UniTask.Delay(withDelay ? REWARD_DELAY_BEFORE_CLOSE : 100);
        _time = null;
        // If the window is already closed, nothing else runs, so a second Close cannot run
        // CallBack twice.
        if (!window.activeSelf)
        {
            return;
        }
       
        window.SetActive(false);
        
        foreach (var box in rewardBoxes)
        {
            box.SetActive(false);
        }
        
        foreach (var image in images)
        {
           image.sprite = null;
        }
        CallBack();
        rewardFlag = false;
    }

    private async void EnergyRewardClose(EnergyRewardData energyReward)
    {
        foreach (var animator in energyReward.atomAnimators)
        {
            animator.SetBool(Shake, true);
        }
        
        // 1800 ms gives the shake animation time to play before the comets appear.
        await UniTask.Delay(1800);
        // The comet count comes from quantity × 0.2, and the loop uses <=. For example, 30 energy
        // gives 6.0, so comets 0 to 6 (seven) are activated; 5 energy gives two. The count is
        // capped at energyComets.Count.
        var systemAmountReward = currentRewards.Find(reward => reward.item == ENERGY).quantity * 0.2;
        SetRandomCometsTarget(energyReward.energyReward);
        for (var i = 0; i <= systemAmountReward && i < energyComets.Count; i++)
        {
            energyComets[i].SetActive(true);
        }
        
        energyReward.energyReward.gameObject.SetActive(false);
        rewardFlag = false;
        WaitingArriveComets();
    }

    private async void WaitingArriveComets()
    {
        // The loop polls every 300 ms until every comet has hidden itself on arrival.
        while (energyComets.Any(comet => comet.activeSelf))
        {
            await UniTask.Delay(300);
        }
        CallBack();
    }

    // ReSharper disable once InconsistentNaming
    void CallBack()
    {
        // While paused, the pending callbacks go to the pause controller, and the energy UI update
        // for this call is skipped.
        if (PauseController.instance.isPaused)
        {
            PauseController.instance.AddCallback(_callBack);
            return;
        }
        // The total is taken before the callbacks run, because a queued EnergyRewardShow inside
        // them calls Show and replaces currentRewards.
        var energyAmount = currentRewards.Where(reward => reward.item == ENERGY).Sum(reward => reward.quantity);
        _callBack?.Invoke();
        UpdateUI(energyAmount);
    }
}
