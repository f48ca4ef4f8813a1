/*
 * Loads the fact catalogue from JSON, keeps only facts whose DLC is available, and builds FactCard
 * indexes by tag, by DLC and by id. Start waits for the content version check, loads the catalogue
 * if it has not been parsed yet, filters it, and then builds the cards. Cards are either all
 * marked Listened, or built on a worker thread from the saved card data. Most public methods are
 * read-only queries over these indexes, used for search, themes and DLC purchases. LoadingFacts
 * tracks facts whose picture or speech is still missing; removing a fact from it refreshes the
 * card, the deck UI and the save. DownLoad fetches the catalogue once per logged-in product,
 * merges the results and persists them.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using UniRx.Async;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Registers itself with the sound and picture repositories in Start, so those loaders can query it
/// as an uploaded-content repository.
/// </summary>
public class FactsController : Persistable, IUploadedContentRepository
{
    /// <summary>
    /// The parsed catalogue, which stays null until Load or Parse runs. FilterByProductsFactsObject
    /// replaces its item list in place, so filtered-out facts stay gone until ReloadFacts parses
    /// again.
    /// </summary>
    private FactsObject _facts;
    public static FactsController Instance { get; protected set; }

    /// <summary>
    /// Facts queued for content download; membership uses Fact equality. Entries are added by
    /// AddFactToLoading and leave only through RemoveSpecificFactFromLoading, once HasFact reports
    /// the content present.
    /// </summary>
    public readonly HashSet<Fact> LoadingFacts = new HashSet<Fact>();

    /// <summary>
    /// Cards for facts reported by the server but absent from the catalogue, always created as
    /// Unavailable. They are kept apart from the tag, DLC and id indexes.
    /// </summary>
    private readonly List<FactCard> unknownFactsFromServer = new List<FactCard>();

    [SerializeField] 
    private TextAsset _textAsset;
    /// <summary>
    /// Tag to cards. The same FactCard instance is placed in every tag list, in its DLC list and in
    /// allFactCards, so a state change made through one index is seen by all of them.
    /// </summary>
    private readonly Dictionary<string, List<FactCard>> factCardByTag = new Dictionary<string, List<FactCard>>();
    /// <summary>
    /// DLC to cards. Unlike the other two indexes, this one also holds facts with no tags.
    /// </summary>
    private readonly Dictionary<string, List<FactCard>> factCardByDLC = new Dictionary<string, List<FactCard>>();
    /// <summary>
    /// Id to card, only for facts with at least one tag. Dictionary.Add throws on a repeated id, so
    /// this must be cleared before any rebuild.
    /// </summary>
    private readonly Dictionary<string, FactCard> allFactCards = new Dictionary<string, FactCard>();
    /// <summary>
    /// Filled lazily by AllPicturesInAllFacts. ClearFactCardDictionaries does not clear it.
    /// </summary>
    private readonly HashSet<string> allPicturesInFacts = new HashSet<string>();
    /// <summary>
    /// Accumulated by AllPicturesInAvailableFacts across calls; entries are only ever added.
    /// </summary>
    private readonly HashSet<string> allPicturesInAvailableFacts = new HashSet<string>();
    private string _externalPath;
    private const string STAGE_PATH_WIN = "\\facts.json";

    private const string STAGE_PATH_LIN = "/facts.json";

    private const string BASE_URL = "/game/course/knowledge/facts/object/";

    /// <summary>
    /// True while any fact is still waiting for its content.
    /// </summary>
    public bool DownloadingProcessExecuting => LoadingFacts.Any();
    public int LoadingContentCount => LoadingFacts.Count;

    public const string THEME_LABEL_ID = "cardsapp_label_2";

    /// <summary>
    /// Singleton setup. A later instance is destroyed, unless PreloaderContent.outOfAccount is set,
    /// in which case the newer instance takes over Instance.
    /// </summary>
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (PreloaderContent.outOfAccount)
                Instance = this;
            else
            {
                Destroy(gameObject);
                // Returning here leaves the destroyed copy without a path.
                return;
            }
        }

        // The forward-slash file name is used on every platform.
        _externalPath = Application.persistentDataPath + STAGE_PATH_LIN;
    }

    /// <summary>
    /// Registration happens first, but the catalogue is touched only inside the version-check
    /// callback. A Parse from an earlier download makes _facts non-null, and then Load is skipped.
    /// </summary>
    private void Start()
    {
        SubscribeOnContentManipulator();
        ContentVersionController.Instance.CheckUpdatedOtherLink(delegate
        {
            if (_facts == null)
                Load();
            FilterAndInitFacts();
        });
    }

    private void SubscribeOnContentManipulator()
    {
        SoundResourceLoader.Instance.AddUploadedContentRepository(this);
        PictureRepository.Instance.AddUploadedContentRepository(this);
    }

    /// <summary>
    /// Filtering must come first, so cards are built only from facts whose DLC is available. With
    /// AllContentImmediatlyAvailable the build is synchronous; otherwise it runs asynchronously and
    /// this method returns before the cards exist.
    /// </summary>
    private void FilterAndInitFacts()
    {
        FilterByProductsFactsObject();
        if (VersionController.Instance.AllContentImmediatlyAvailable)
        {
            InitAllFactsAsIfListened();
            return;
        }
        InitFactCardByTagsAsync();
    }

    /// <summary>
    /// Clearing must precede the re-init, because AddFactToTagDictionary adds to allFactCards, and
    /// that would throw on ids still present from the previous build.
    /// </summary>
    public void ReloadFacts()
    {
        _facts = null;
        Load();
        ClearFactCardDictionaries();
        FilterAndInitFacts();
    }

    /// <summary>
    /// Ignores saved progress: every fact with a non-empty id becomes a card with version 1 in
    /// state Listened. Facts with no tags go only into the DLC index.
    /// </summary>
    private void InitAllFactsAsIfListened()
    {
        foreach (Fact fact in _facts.items.Where(delegate(Fact fact)
        {
            if (fact != null)
            {
                return !string.IsNullOrEmpty(fact._id);
            }
            return false;
        }))
        {
            ChangeExtensionFactImage(fact);
            if (fact.tags.Count < 1)
            {
                AddFactToDlcDictionary(new FactCard(fact, 1, CardsState.Listened));
                continue;
            }
            var factCard = new FactCard(fact, 1, CardsState.Listened);
            AddFactToTagDictionary(factCard);
            AddFactToDlcDictionary(factCard);
        }

        GetFactsSounds();
    }

    /// <summary>
    /// Fire-and-forget (async void): callers such as RebuildFactsCardsApp return while the indexes
    /// are still empty or partly filled, because the build runs on the thread pool. Theme
    /// completion is checked only after the whole build finishes.
    /// </summary>
    private async void InitFactCardByTagsAsync()
    {
        await UniTask.Run(delegate
        {
            foreach (Fact fact in _facts.items.Where(delegate(Fact fact)
                     {
                         if (fact != null)
                         {
                             return !string.IsNullOrEmpty(fact._id);
                         }
                         return false;
                     }))
            {
                ChangeExtensionFactImage(fact);
                // Facts with no tags get a Closed card in the DLC index only, and saved data is
                // not consulted for them.
                if (fact.tags.Count < 1)
                {
                    AddFactToDlcDictionary(new FactCard(fact, 0, CardsState.Closed));
                    continue;
                }
                var cardsData = SaveController.Instance.GameDataContainer.GetCard(fact._id);
                int version = cardsData?.version ?? 0;
                // For a DLC fact whose content HasFact cannot find, the saved state is ignored: no
                // save gives Unavailable, and any save gives Listened. Example: dlc "x", picture
                // missing, saved as Forgotten, so the card gets Listened. Any other fact takes its
                // saved state, or Closed when unsaved. Note that HasFact may write to PictureList
                // here, off the main thread.
                CardsState state = ((!string.IsNullOrEmpty(fact.dlc) && !HasFact(fact)) ? ((cardsData == null) ? CardsState.Unavailable : CardsState.Listened) : (cardsData?.state ?? CardsState.Closed));
                var factCard = new FactCard(fact, version, state);
                AddFactToTagDictionary(factCard);
                AddFactToDlcDictionary(factCard);
            }
        });

        GetFactsSounds();
        CheckReceiveAllCards(TagRepository.Instance.GetDecks());
    }

    /// <summary>
    /// Only DLC facts are touched. Each picture name missing from the bundled resource list is
    /// rewritten in place through ChangeExtensionToPNG, first the main image and then every picture
    /// of every slide. Bundled names and facts with an empty dlc keep their names.
    /// </summary>
    private void ChangeExtensionFactImage(Fact fact)
    {
        if (string.IsNullOrEmpty(fact.dlc))
        {
            return;
        }
        string image = fact.image;
        if (!PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image))
        {
            fact.image = PictureRepository.ChangeExtensionToPNG(image);
        }
        if (fact.slides == null)
        {
            return;
        }
        foreach (Fact.FactSlide factSlide in fact.slides)
        {
            for (int i = 0; i < factSlide.pictures.Length; i++)
            {
                if (!PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(factSlide.pictures[i]))
                {
                    factSlide.pictures[i] = PictureRepository.ChangeExtensionToPNG(factSlide.pictures[i]);
                }
            }
        }
    }

    /// <summary>
    /// Adds the card to allFactCards and to each of its tags. When a tag list is new it already
    /// contains the card, so the Exists check then skips a second add; for existing lists it
    /// prevents a duplicate id within one tag.
    /// </summary>
    private void AddFactToTagDictionary(FactCard factCard)
    {
        allFactCards.Add(factCard.GetId(), factCard);
        foreach (string tag in factCard.tags)
        {
            if (!factCardByTag.ContainsKey(tag))
                factCardByTag.Add(tag, new List<FactCard>
                {
                    factCard
                });
            if (!factCardByTag[tag].Exists(delegate(FactCard fact)
                {
                    return fact._id == factCard._id;
                }))
                factCardByTag[tag].Add(factCard);
        }
    }

    /// <summary>
    /// Same single-entry rule as the tag index, keyed by the card's Dlc.
    /// </summary>
    private void AddFactToDlcDictionary(FactCard factCard)
    {
        string dlc = factCard.Dlc;
        if (!factCardByDLC.ContainsKey(dlc))
            factCardByDLC.Add(dlc, new List<FactCard>
            {
                factCard
            });
        if (!factCardByDLC[dlc].Exists(delegate(FactCard fact)
            {
                return fact._id == factCard._id;
            }))
            factCardByDLC[dlc].Add(factCard);
    }

    private void ClearFactCardDictionaries()
    {
        factCardByTag.Clear();
        factCardByDLC.Clear();
        allFactCards.Clear();
    }

    /// <summary>
    /// Rebuilds from the current, already filtered _facts without reloading or refiltering. The
    /// asynchronous build leaves the indexes empty until it completes.
    /// </summary>
    public void RebuildFactsCardsApp()
    {
        ClearFactCardDictionaries();
        InitFactCardByTagsAsync();
    }

    /// <summary>
    /// Keeps only facts whose dlc passes DLCsRepository.CheckAvailabilityContent, and requires
    /// _facts to be loaded.
    /// </summary>
    public void FilterByProductsFactsObject()
    {
        _facts.items = _facts.items.Where(delegate(Fact fact)
        {
            return DLCsRepository.Instance.CheckAvailabilityContent(fact.dlc);
        }).ToList();
    }

    private void GetFactsSounds()
    {
    }

    public static void GetSoundResource(string factSound, Action onClipGot)
    {
        SoundResourceLoader.Instance.GetSoundResources(new List<string> { factSound }, onClipGot);
    }

    /// <summary>
    /// Only the first tag of each saved card is checked against the tag index.
    /// </summary>
    public List<CardsData> AvailableCardsByCurrentTag()
    {
        return SaveController.Instance.GameDataContainer.ReceiveCardsByCurrentTag.Where(delegate(CardsData card)
        {
            return AvailableFact(card.tags[0], card._id);
        }).ToList();
    }

    public bool HasFactsByTag(string tag)
    {
        return factCardByTag.ContainsKey(tag);
    }

    /// <summary>
    /// An empty set short-circuits to false before the lookup.
    /// </summary>
    public bool FactLoading(Fact fact)
    {
        if (LoadingFacts == null || LoadingFacts.Count < 1)
        {
            return false;
        }
        return LoadingFacts.Contains(fact);
    }

    /// <summary>
    /// Returns false for an unknown tag, or when the id is not in that tag's list.
    /// </summary>
    public bool AvailableFact(string tag, string id)
    {
        if (!factCardByTag.ContainsKey(tag))
        {
            return false;
        }
        int cardIndex = factCardByTag[tag].FindIndex(delegate(FactCard fact)
        {
            return fact._id == id;
        });
        // Available means the state is above Unavailable: only cards of an unowned DLC are not.
        return cardIndex >= 0 && factCardByTag[tag][cardIndex].state > CardsState.Unavailable;
    }

    /// <summary>
    /// The picture counts as present when the bundled list maps it to a value above -1, or when it
    /// exists on disk. In the disk case it is also recorded in PictureList with 0. Speech is
    /// checked for the current language only once a picture is found, and both must be present.
    /// </summary>
    public bool HasFact(Fact fact)
    {
        bool result = false;
        bool hasPicture = PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(fact.image) && PictureRepository.Instance.FromResourcesPictureList.Dictionary[fact.image] > -1;
        if (!hasPicture && PictureRepository.Instance.PictureExistHdd(fact.image))
        {
            hasPicture = true;
            PictureRepository.Instance.PictureList.OnUpdate(fact.image, 0);
        }
        if (hasPicture)
        {
            result = SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(fact.speech, LanguageControl.languagecontrol.Language);
        }
        return hasPicture && result;
    }

    /// <summary>
    /// Built once from every fact with a non-empty image and then returned as cached. If no fact
    /// has an image the set stays empty, so it is rebuilt on every call.
    /// </summary>
    public HashSet<string> AllPicturesInAllFacts
    {
        get
        {
            if (allPicturesInFacts.Count > 0)
            {
                return allPicturesInFacts;
            }
            foreach (Fact fact in _facts.items.Where(delegate(Fact fact)
            {
                return !string.IsNullOrEmpty(fact.image) && !allPicturesInFacts.Contains(fact.image);
            }))
            {
                allPicturesInFacts.Add(fact.image);
            }
            return allPicturesInFacts;
        }
    }

    /// <summary>
    /// On each call, adds the images of cards at Listened or above from every tag list. Images
    /// already in the set are skipped, and nothing is removed when a card's state later drops.
    /// </summary>
    public HashSet<string> AllPicturesInAvailableFacts
    {
        get
        {
            foreach (List<FactCard> orderedFactCards in factCardByTag.Values)
            {
                allPicturesInAvailableFacts.UnionWith(orderedFactCards.Where(delegate(FactCard fact)
                {
                    if (!string.IsNullOrEmpty(fact.image) && !allPicturesInAvailableFacts.Contains(fact.image))
                    {
                        return fact.state >= CardsState.Listened;
                    }
                    return false;
                }).Select((FactCard card) => card.image).Distinct());
            }
            return allPicturesInAvailableFacts;
        }
    }

    /// <summary>
    /// A fact matches when its tags contain every requested tag and its order passes IsWithinRange.
    /// For example, requested ["a","b"] against fact tags ["b","c","a"] gives an intersection of 2,
    /// which equals 2, so it matches. Because Intersect yields distinct items, a request repeating
    /// a tag can never match. ToDictionary throws if two matching facts share an id.
    /// </summary>
    public Dictionary<string, Fact> Filter(List<string> tags, int min, int max)
    {
        return (from item in _facts.items
            where item.tags.Intersect(tags).Count() == tags.Count && item.order.IsWithinRange(min, max)
            select item).ToDictionary((Fact fact) => fact._id, (Fact fact) => fact);
    }

    public Dictionary<string, Fact> Filter(GameStageData stage)
    {
        return Filter(stage.tags, stage.orderMin, stage.orderMax);
    }

    /// <summary>
    /// Single tag with the widest order range.
    /// </summary>
    public Dictionary<string, Fact> Filter(string tag)
    {
        return Filter(new List<string>
        {
            tag
        }, 0, int.MaxValue);
    }

    /// <summary>
    /// Merges whole-catalogue word matches with theme-name matches and removes duplicates.
    /// </summary>
    public async UniTask<List<Fact>> FilterByWords(List<string> partsOfWord)
    {
        List<Fact> foundFacts = await FilterByPartOfWord(partsOfWord);
        foundFacts.AddRange(FactsByThemeInWords(partsOfWord));
        return foundFacts.Distinct().ToList();
    }

    /// <summary>
    /// Runs on the thread pool. When ProductFilter.ProductFilterPredicate is set, a fact must also
    /// pass it for its dlc; the closure replaces foundFacts with the result.
    /// </summary>
    private async UniTask<List<Fact>> FilterByPartOfWord(List<string> partsOfWord)
    {
        List<Fact> foundFacts = new List<Fact>();

        await UniTask.Run(delegate
        {
            if (ProductFilter.ProductFilterPredicate == null)
            {
                foundFacts = _facts.items.Where(delegate(Fact fact)
                {
                    return fact.AnyWordStartByPartOfWord(partsOfWord);
                }).ToList();
                return;
            }
            foundFacts = _facts.items.Where(delegate(Fact fact)
            {
                return ProductFilter.ProductFilterPredicate(fact.dlc) && fact.AnyWordStartByPartOfWord(partsOfWord);
            }).ToList();
        });
        return foundFacts;
    }

    /// <summary>
    /// Only word parts longer than 3 characters are used. For each part, the first deck in
    /// FilteredDeckSounds whose localized name starts with the part (ignoring case) and that has
    /// indexed cards adds all its cards; the break stops at that deck. Example: "anim" matching a
    /// deck named "Animals" adds every card of that deck, while "cat" is skipped as too short.
    /// </summary>
    public List<Fact> FactsByThemeInWords(List<string> partsOfWord)
    {
        List<Fact> themeFacts = new List<Fact>();
        using (IEnumerator<string> enumerator = (from part in partsOfWord
            where !string.IsNullOrEmpty(part) && part.Length > 3
            select part).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                string partOfWord = enumerator.Current;
                foreach (KeyValuePair<string, string> item in TagRepository.Instance.FilteredDeckSounds.Where(delegate(KeyValuePair<string, string> deck)
                         {
                             if (factCardByTag.ContainsKey(deck.Key))
                             {
                                 return LanguageControl.languagecontrol.GetbyIndex(deck.Value).StartsWith(partOfWord, StringComparison.OrdinalIgnoreCase);
                             }
                             return false;
                         }))
                {
                    themeFacts.AddRange(factCardByTag[item.Key]);
                    break;
                }
            }
        }
        return themeFacts.Distinct().ToList();
    }

    /// <summary>
    /// Same merge as FilterByWords, limited to cards whose state is above Listened.
    /// </summary>
    public async UniTask<List<FactCard>> FilterByWordsInAvailable(List<string> partsOfWord)
    {
        List<FactCard> foundCards = await FilterByPartOfWordInAvailable(partsOfWord);
        foundCards.AddRange(AvailableFactsByThemeInWords(partsOfWord));
        return foundCards.Distinct().ToList();
    }

    /// <summary>
    /// Here "available" means a state strictly above Listened, which is stricter than
    /// AvailableFact's rule of above Unavailable.
    /// </summary>
    public async UniTask<List<FactCard>> FilterByPartOfWordInAvailable(List<string> partsOfWord)
    {
        List<FactCard> foundCards = new List<FactCard>();
        await UniTask.Run(delegate
        {
            foundCards = (from fact in factCardByTag.Values.SelectMany((List<FactCard> theme) => theme)
                where fact.state > CardsState.Listened
                select fact).Where(delegate(FactCard fact)
            {
                return fact.AnyWordStartByPartOfWord(partsOfWord);
            }).ToList();
        });
        return foundCards;
    }

    /// <summary>
    /// Mirrors FactsByThemeInWords, keeping only cards of the matched deck whose state is above
    /// Listened.
    /// </summary>
    public List<FactCard> AvailableFactsByThemeInWords(List<string> partsOfWord)
    {
        List<FactCard> themeCards = new List<FactCard>();
        using (IEnumerator<string> enumerator = (from part in partsOfWord
            where !string.IsNullOrEmpty(part) && part.Length > 3
            select part).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                string partOfWord = enumerator.Current;
                foreach (KeyValuePair<string, string> item in TagRepository.Instance.FilteredDeckSounds.Where(delegate(KeyValuePair<string, string> deck)
                         {
                             if (factCardByTag.ContainsKey(deck.Key))
                             {
                                 return LanguageControl.languagecontrol.GetbyIndex(deck.Value).StartsWith(partOfWord, StringComparison.OrdinalIgnoreCase);
                             }
                             return false;
                         }))
                {
                    themeCards.AddRange(factCardByTag[item.Key].Where((FactCard fact) => fact.state > CardsState.Listened));
                    break;
                }
            }
        }
        return themeCards.Distinct().ToList();
    }

    /// <summary>
    /// Linear scan that returns the first card with this image in dictionary order, or null. Facts
    /// without tags are not searched, since only allFactCards is scanned.
    /// </summary>
    public Fact GetFactByImage(string image)
    {
        return allFactCards.Where((KeyValuePair<string, FactCard> pair) => pair.Value.image == image).Select((KeyValuePair<string, FactCard> pair) => pair.Value).FirstOrDefault();
    }

    public FactCard GetFactCardById(string id)
    {
        FactCard result = null;
        allFactCards.TryGetValue(id, out result);
        return result;
    }

    public string[] GetFactProduct(string id)
    {
        return GetProducts(GetFactCardById(id));
    }

    public string[] GetFactProductByPicture(string picture)
    {
        return GetProducts(GetFactByImage(picture));
    }

    /// <summary>
    /// A missing fact yields a one-element array holding an empty string, not an empty array.
    /// </summary>
    private static string[] GetProducts(Fact fact)
    {
        if (fact == null)
        {
            return new string[1] { string.Empty };
        }
        return DLCsRepository.Instance.GetProductsForDlc(fact.dlc);
    }

    public bool HasLostFactFromTag(string tag)
    {
        if (factCardByTag.ContainsKey(tag))
        {
            return factCardByTag[tag].Any(delegate(FactCard fact)
            {
                return fact.state == CardsState.Forgotten;
            });
        }
        return false;
    }

    /// <summary>
    /// The tag is only checked for existence; the card is looked up by id, whether or not it
    /// belongs to that tag.
    /// </summary>
    public bool CheckForgottenFact(string tag, string id)
    {
        FactCard factCardById = GetFactCardById(id);
        if (factCardByTag.ContainsKey(tag) && factCardById != null)
        {
            return factCardById.state == CardsState.Forgotten;
        }
        return false;
    }

    /// <summary>
    /// Indexes the tag directly, so an unknown tag throws KeyNotFoundException; GetFactBySpeech
    /// inherits this.
    /// </summary>
    public bool HasFactBySpeech(string tag, string speech)
    {
        return factCardByTag[tag].Any(delegate(FactCard fact)
        {
            return fact.speech == speech;
        });
    }

    public bool HasPurchasingNotOpenedCards(string tagName)
    {
        if (!string.IsNullOrWhiteSpace(tagName) && factCardByTag.ContainsKey(tagName))
        {
            return factCardByTag[tagName].Any(CardGUI.NewPurchasingCard);
        }
        return false;
    }

    public Fact GetFactBySpeech(string tag, string speech)
    {
        if (HasFactBySpeech(tag, speech))
        {
            return factCardByTag[tag].Find(delegate(FactCard fact)
            {
                return fact.speech == speech;
            });
        }
        return null;
    }

    /// <summary>
    /// Looks only in the list of the fact's first tag. A fact with no tags, or whose first tag is
    /// not indexed, throws instead of returning null.
    /// </summary>
    public FactCard GetFactCard(Fact fact)
    {
        int cardIndex = factCardByTag[fact.tags[0]].FindIndex((FactCard fct) => fct._id == fact._id);
        if (cardIndex >= 0)
        {
            return factCardByTag[fact.tags[0]][cardIndex];
        }
        return null;
    }

    /// <summary>
    /// An unknown tag yields an empty list through GetFactsByTag; with a product predicate set, a
    /// card must pass it for its dlc before word matching.
    /// </summary>
    public List<FactCard> FilterFromTagByPartOfWord(string tag, List<string> partsOfWord)
    {
        if (ProductFilter.ProductFilterPredicate != null)
        {
            return GetFactsByTag(tag).Where(delegate(FactCard fact)
            {
                if (ProductFilter.ProductFilterPredicate(fact.dlc))
                {
                    return fact.AnyWordStartByPartOfWord(partsOfWord);
                }
                return false;
            }).ToList();
        }
        return GetFactsByTag(tag).Where(delegate(FactCard fact)
        {
            return fact.AnyWordStartByPartOfWord(partsOfWord);
        }).ToList();
    }

    /// <summary>
    /// Returns the live index list, not a copy, so a caller that changes it changes the index.
    /// </summary>
    public List<FactCard> GetFactsByTag(string tag)
    {
        if (!factCardByTag.TryGetValue(tag, out var value))
        {
            return new List<FactCard>();
        }
        return value;
    }

    /// <summary>
    /// The comparator is chosen when this method is called, but filtering and sorting are deferred
    /// until the result is enumerated, and then see the list as it is at that time.
    /// </summary>
    public IEnumerable<FactCard> GetFactsByTagAndFilteredByOrder(string tag)
    {
        if (!factCardByTag.TryGetValue(tag, out var value))
        {
            return new FactCard[0];
        }
        return (from fact in value
            where fact.order.IsWithinRange(0, int.MaxValue)
            select fact).OrderByDescending((FactCard fact) => fact, GetComparator());
    }

    private FactCardsComparator GetComparator()
    {
        if (!VersionController.Instance.IsSHduchen)
        {
            return new FactCardsComparator();
        }
        return new SHduchenFactCardsComparator();
    }

    /// <summary>
    /// Cards are gathered in the order of the given themes; a card shared by several themes keeps
    /// its first position. Unknown themes add nothing.
    /// </summary>
    public IEnumerable<FactCard> GetFactsByTags(List<string> themes)
    {
        List<FactCard> factCards = new List<FactCard>();
        foreach (string tag in themes)
        {
            List<FactCard> tagCards;
            foreach (FactCard item in (factCardByTag.TryGetValue(tag, out tagCards) ? tagCards : new List<FactCard>()).Where((FactCard fact) => !factCards.Contains(fact)))
            {
                factCards.Add(item);
            }
        }
        return factCards;
    }

    /// <summary>
    /// For each given theme, collects the ids of saved cards at Listened or above that carry that
    /// theme. ToDictionary throws if the same theme is passed twice.
    /// </summary>
    public void CheckReceiveAllCards(List<string> themes)
    {
        var themeDictionary = themes.ToDictionary(key => key, _ => new List<string>());

        foreach (var card in SaveController.Instance.GameDataContainer.Cards)
        {

            if (card.state >= CardsState.Listened)
            {
                foreach (var theme in card.tags.Where(thm => themeDictionary.ContainsKey(thm)))
                {
                    themeDictionary[theme].Add(card._id);
                }
            }
        }

        // A theme is marked complete when the number of its saved cards at Listened or above
        // equals the number of cards loaded for it. A theme with no cards in either counts as
        // complete at 0 == 0.
        foreach (var pair in themeDictionary.Where(pair => pair.Value.Count == GetFactsByTag(pair.Key).Count))
        {
            SaveController.Instance.AddCompleteTags(pair.Key);
        }
    }

    /// <summary>
    /// For every tag in the snapshot, finds the card with that id in that tag's list and copies the
    /// version into quantity and the state. An unindexed tag throws, and a card missing from a tag
    /// list gives a null item. The shared card instances carry the change into the other indexes.
    /// </summary>
    public void UpdateFactCardByTag(CardsDataSnapshot data)
    {
        foreach (FactCard item in data.tags.Select((string tagName) => factCardByTag[tagName].Find((FactCard fact) => fact._id == data.id)))
        {
            item.quantity = data.version;
            item.state = data.state;
        }
    }

    public bool ContainsDLC(string dlc)
    {
        return factCardByDLC.ContainsKey(dlc);
    }

    public bool HasFactBySpeechFromDlc(string dlc, string speech)
    {
        if (factCardByDLC.ContainsKey(dlc))
        {
            return factCardByDLC[dlc].Any(delegate(FactCard fact)
            {
                return fact.speech == speech;
            });
        }
        return false;
    }

    /// <summary>
    /// Throws for an unknown dlc. When no card is Unavailable it logs and returns a new empty list;
    /// otherwise it returns every Unavailable card.
    /// </summary>
    public List<FactCard> GetUnavailableFactsByDlc(string dlc)
    {
        if (factCardByDLC[dlc].All(delegate(FactCard fact)
            {
                return fact.state != CardsState.Unavailable;
            }))
        {
            UnityEngine.Debug.Log("Not Found Unavailable cardsState GetUnavailableFactsByDlc: " + dlc);
            return new List<FactCard>();
        }

        return factCardByDLC[dlc].FindAll((FactCard fact) => fact.state == CardsState.Unavailable);
    }

    public Fact GetFactBySpeechFromDlc(string dlc, string speech)
    {
        if (HasFactBySpeechFromDlc(dlc, speech))
        {
            return factCardByDLC[dlc].Find(delegate(FactCard fact)
            {
                return fact.speech == speech;
            });
        }
        return null;
    }

    /// <summary>
    /// Unknown dlc throws; no speech match returns null.
    /// </summary>
    public FactCard GetFactCardBySpeechFromDlc(string dlc, string speech)
    {
        return factCardByDLC[dlc].Find(delegate(FactCard fact)
        {
            return fact.speech == speech;
        });
    }

    /// <summary>
    /// Unknown dlc throws; no image match returns null.
    /// </summary>
    public FactCard GetFactCardByPicturesFromDlc(string dlc, string image)
    {
        return factCardByDLC[dlc].Find(delegate(FactCard fact)
        {
            return fact.image == image;
        });
    }

    /// <summary>
    /// Collects cards from the listed DLCs that are indexed, then, for each picture used by any of
    /// them, adds every card with that image not already added, and finally keys the result by id.
    /// Example: pictures ["a","b"] with cards X(a), Y(a), Z(c) gives X and Y. An empty DLC list
    /// returns an empty dictionary at once.
    /// </summary>
    private Dictionary<string, FactCard> FindByPictures(List<string> dlcList, List<string> pictures)
    {
        if (dlcList.Count < 1)
        {
            return new Dictionary<string, FactCard>();
        }
        List<FactCard> listFromDlc = new List<FactCard>();
        foreach (string _dlc in dlcList.Where((string _dlc) => factCardByDLC.ContainsKey(_dlc)))
        {
            listFromDlc.AddRange(factCardByDLC[_dlc]);
        }
        List<FactCard> filteredByPurchases = new List<FactCard>();
        foreach (string pic in pictures.Where(delegate (string pic)
                 {
                     return listFromDlc.Any((FactCard fact) => fact.image == pic);
                 }))
        {
             filteredByPurchases.AddRange((from fact in listFromDlc.FindAll((FactCard fact) => fact.image == pic)
                                           where filteredByPurchases.All((FactCard card) => card._id != fact._id)
                                           select fact));
        }
        Dictionary<string, FactCard> cardsById = new Dictionary<string, FactCard>();
        foreach (var factCard in filteredByPurchases.Where(delegate(FactCard factCard)
        {
            return !cardsById.ContainsKey(factCard._id);
        }))
        {
            cardsById.Add(factCard._id, factCard);
        }
        return cardsById;
    }

    /// <summary>
    /// Live list; an unknown dlc throws.
    /// </summary>
    public List<FactCard> FactsByDlc(string dlc)
    {
        return factCardByDLC[dlc];
    }

    public bool CheckFactImageByDlc(string dlc, string image)
    {
        if (factCardByDLC.ContainsKey(dlc))
        {
            return factCardByDLC[dlc].Any(delegate(FactCard fact)
            {
                return fact.image == image;
            });
        }
        return false;
    }

    /// <summary>
    /// Returns null, not an empty list, for an unknown dlc. SelectMany is lazy, so the Contains
    /// filter sees tags added earlier in this same loop, and a tag shared by several cards is added
    /// once.
    /// </summary>
    public List<string> AllTagsInDlc(string dlc)
    {
        if (!factCardByDLC.ContainsKey(dlc))
        {
            return null;
        }
        List<string> tags = new List<string>();
        foreach (string item in factCardByDLC[dlc].SelectMany((FactCard fact) => from tag in fact.tags
            where !tags.Contains(tag)
            select tag))
        {
            tags.Add(item);
        }
        return tags;
    }

    /// <summary>
    /// Sets state and version on the DLC card, then pushes the same data through the tag index,
    /// where the version lands in quantity. Without this DLC card nothing is updated, not even the
    /// tag lists.
    /// </summary>
    public void UpdateFactCardByDlc(string dlc, CardsData data)
    {
        if (!factCardByDLC.ContainsKey(dlc))
            return;

        FactCard factCard = factCardByDLC[dlc].Find(delegate(FactCard fact) {
            return fact._id == data._id;
        });
        if (factCard == null)
            return;
        factCard.state = data.state;
        factCard.version = data.version;
        UpdateFactCardByTag((CardsDataSnapshot)data);
    }

    /// <summary>
    /// No duplicate check, so the same id can be added more than once; GetUnknownFact returns the
    /// first entry.
    /// </summary>
    public void AddUnknownFactFromServer(Fact fact)
    {
        FactCard factCard = new FactCard(fact, 0, CardsState.Unavailable);
        ChangeExtensionFactImage(fact);
        unknownFactsFromServer.Add(factCard);
    }

    public int UnknownListFactIndex(string id)
    {
        return unknownFactsFromServer.FindIndex(delegate(FactCard fact)
        {
            return fact._id == id;
        });
    }

    /// <summary>
    /// Returns null when the id was never added.
    /// </summary>
    public FactCard GetUnknownFact(string id)
    {
        int unknownIndex = UnknownListFactIndex(id);
        if (unknownIndex >= 0)
        {
            return unknownFactsFromServer[unknownIndex];
        }
        return null;
    }

    /// <summary>
    /// Saves the fact through SaveController and copies the resulting snapshot into the tag index;
    /// a null fact is ignored.
    /// </summary>
    public void AddCardToSave(Fact fact)
    {
        if (fact == null)
        {
            return;
        }
        CardsDataSnapshot data = SaveController.Instance.AddFactToSave(fact);
        UpdateFactCardByTag(data);
    }

    public FactCard GetRandomFact()
    {
        // Picks among all tagged cards, passing the same order range check used by
        // GetFactsByTagAndFilteredByOrder.
        return allFactCards.Values.ToList().GetRandomElement((FactCard fact) => fact.order.IsWithinRange(0, int.MaxValue));
    }

    /// <summary>
    /// Used with afterPurchase true, so every card of the DLC is queued even when its content is
    /// already present.
    /// </summary>
    public void PrepareLoadConentFromDLC(string dlc)
    {
        if (!factCardByDLC.ContainsKey(dlc))
        {
            Debug.Log("Not Found Facts by dlc: " + dlc);
            return;
        }
        List<FactCard> dlcCards = factCardByDLC[dlc];
        if (dlcCards.Count < 1)
        {
            return;
        }
        foreach (FactCard factCard in dlcCards)
        {
            AddFactToLoading(factCard, true);
        }
    }

    /// <summary>
    /// Iterates over a copy, because each call may remove from LoadingFacts. Only facts whose
    /// content is now present leave the set.
    /// </summary>
    public void CheckContentLoadingAll()
    {
        Fact[] loadingFacts = LoadingFacts.ToArray();
        foreach (Fact fact in loadingFacts)
        {
            RemoveSpecificFactFromLoading(fact);
        }
    }

    /// <summary>
    /// ToList fixes the DLC selection before any card is queued.
    /// </summary>
    public void AddLoadingContentByDLC(IEnumerable<string> DLCs)
    {
        foreach (string key2 in DLCs.Where(ContainsDLC).ToList())
        {
            foreach (FactCard fact in FactsByDlc(key2))
            {
                AddFactToLoading(fact, false);
            }
        }
    }

    /// <summary>
    /// Only pictures belonging to the player's own DLCs are considered.
    /// </summary>
    public void PrepareForDownloadFromPictures(IEnumerable<string> pictures)
    {
        foreach (KeyValuePair<string, FactCard> pair in FindByPictures(DLCsRepository.Instance.MyDLCs, pictures.ToList()))
        {
            AddFactToLoading(pair.Value, false);
        }
    }

    /// <summary>
    /// Outside a purchase, a fact whose content is present is refreshed from the save instead of
    /// being queued. The deck UI is notified only when the fact is newly added and a cards view
    /// exists.
    /// </summary>
    private void AddFactToLoading(Fact factCard, bool afterPurchase)
    {
        if (!afterPurchase && HasFact(factCard))
        {
            UpdateFactInEntities(factCard);
        }
        else if (!LoadingFacts.Contains(factCard))
        {
            LoadingFacts.Add(factCard);
            if (CardsViewBase.Instance != null)
            {
                CardsViewBase.Instance.EnableLoadingUIOnDecks(factCard.tags);
                CardsViewBase.Instance.ChangeStateFactBySpeech(factCard.speech);
            }
        }
    }

    /// <summary>
    /// One entry per loading fact, so a DLC can appear several times.
    /// </summary>
    public string[] GetLoadingContentDLC()
    {
        return LoadingFacts.Select((Fact fact) => fact.dlc).ToArray();
    }

    /// <summary>
    /// Works on a snapshot array, so removal during the loop does not disturb the set.
    /// </summary>
    public void RemoveBySpeech(string speech)
    {
        foreach (Fact item in FiltredLoadingFacts((Fact fact) => fact.speech == speech))
        {
            Debug.Log(("Try Remove fact in factLoading: " + item._id) + " by speech: " + speech);
            RemoveSpecificFactFromLoading(item);
        }
    }

    public void RemoveByPicture(string picture)
    {
        foreach (Fact item in FiltredLoadingFacts((Fact fact) => fact.image == picture))
        {
            Debug.Log(("Try Remove fact in factLoading: " + item._id) + " by picture: " + picture);
            RemoveSpecificFactFromLoading(item);
        }
    }

    /// <summary>
    /// Copies the matches to an array so callers can remove from LoadingFacts while looping.
    /// </summary>
    private Fact[] FiltredLoadingFacts(Func<Fact, bool> predicate)
    {
        if (LoadingFacts.Count < 1)
        {
            return new Fact[0];
        }
        return LoadingFacts.Where(predicate).ToArray();
    }

    /// <summary>
    /// Acts only when the content is present and the fact was in the set; a missing item stays
    /// queued. The save happens only when every card of the fact's DLC is above Listened, and an
    /// unindexed dlc throws at that check.
    /// </summary>
    private void RemoveSpecificFactFromLoading(Fact fact)
    {
        if (!HasFact(fact) || !LoadingFacts.Remove(fact))
        {
            return;
        }
        UpdateFactInEntities(fact);
        if (CardsViewBase.Instance != null)
        {
            CardsViewBase.Instance.ChangeStateFactBySpeech(fact.speech);
            CardsViewBase.Instance.DisableLoadingUIOnDecks(fact.tags);
        }
        Debug.Log(("Remove fact in factLoading: " + fact._id) + " factLoadingCount: " + LoadingFacts.Count);
        PurchaseLoadingGUI.Instance.SetLoadingInfo();
        if (!factCardByDLC[fact.dlc].All(factCard => factCard.state > CardsState.Listened))
        {
            return;
        }
        SaveController.Instance.SaveObject();
    }
    protected override void AfterDownload()
    {
        PictureRepository.Instance.Proceed();
    }

    /// <summary>
    /// A card with no save entry is refreshed as Closed, with a fixed date string and the fact's
    /// own version; the result updates both the tag and the DLC indexes.
    /// </summary>
    private void UpdateFactInEntities(Fact factCard)
    {
        CardsData cardsData = SaveController.Instance.GameDataContainer.GetCard(factCard._id);
        if (cardsData == null)
            cardsData = new CardsData(CardsState.Closed, factCard.tags, "01/01/2000 12:00:00 AM", factCard._id, factCard.version, 0);
        UpdateFactCardByTag((CardsDataSnapshot)cardsData);
        UpdateFactCardByDlc(factCard.dlc, cardsData);
    }

    public void ChangeStateCard(Fact fact, CardsState cardsState)
    {
        SaveController saveController = SaveController.Instance;
        CardsData card = saveController.GameDataContainer.GetCard(fact._id);
        // A state only moves forward, except that Listened and higher can always be written, so a
        // forgotten card listened again is Listened once more. A card with no save entry is ignored.
        if (card == null || (cardsState < CardsState.Listened && cardsState <= card.state))
        {
            return;
        }
        card.state = cardsState;
        // Uses the last server time, formatted with a 12-hour clock and the invariant culture so
        // the stored text does not depend on device locale.
        card.listeningDateTime = TimeChecker.LastTimeFromServerWithTicks.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
        saveController.SaveObject();
        UpdateFactCardByTag((CardsDataSnapshot)card);
        // Completion is rechecked only for this fact's own tags.
        CheckReceiveAllCards(fact.tags);
    }

    public override string Path => _externalPath;

    /// <summary>
    /// Base parsing runs first, then _facts is replaced. The indexes are not rebuilt here; that is
    /// left to Start, ReloadFacts or RebuildFactsCardsApp.
    /// </summary>
    public override void Parse(string json)
    {
        base.Parse(json);
        _facts = JsonConvert.DeserializeObject<FactsObject>(json);
    }

    /// <summary>
    /// Builds two Fact objects from inline JSON literals, both tagged startSpeech.
    /// </summary>
    private Fact[] CreateFactTests()
    {
        Fact[] factList = new Fact[2];
        string json1 =
            "{\"_id\":\"startSpeech_testFact1\",\"dlc\":\"logopedia\",\"version\":0,\"label\":\"facts_label_826\",\"type\":\"EXERCISE\",\"tags\":[\"startSpeech\"],\"sound\":\"\",\"repetitions\":1,\"image\":\"868_hippo.svg\",\"speech\":\"fact_speech_826\",\"order\":0,\"status\":\"PUBLISHED\",\"comment\":null,\"resources\":[\"fact_speech_829\"],\"slides\":[{\"time\":2.0,\"pictures\":[\"869_hippo_open_m.svg\"],\"times\":[],\"text\":\"fact_speech_827\"},{\"time\":2.0,\"pictures\":[\"870_close_m.svg\"],\"times\":[],\"text\":\"fact_speech_828\"},{\"time\":3.0,\"pictures\":[\"869_hippo_open_m.svg\"],\"times\":[],\"text\":null},{\"time\":3.0,\"pictures\":[\"869_hippo_open_m.svg\"],\"times\":[],\"text\":null},{\"time\":3.0,\"pictures\":[\"869_hippo_open_m.svg\"],\"times\":[],\"text\":null},{\"time\":3.0,\"pictures\":[\"870_close_m.svg\"],\"times\":[],\"text\":null},{\"time\":3.0,\"pictures\":[\"870_close_m.svg\"],\"times\":[],\"text\":null},{\"time\":3.0,\"pictures\":[\"870_close_m.svg\"],\"times\":[],\"text\":null}],\"require\":\"random\"}";
        factList[0] = JsonConvert.DeserializeObject<Fact>(json1);

        string json2 =
            "{\"image\":\"fact_aircrafts_32.svg\",\"speech\":\"fact_speech_854\",\"order\":0,\"tags\":[\"startSpeech\"],\"resources\":[\"fact_speech_857\"],\"sound\":\"\",\"repetitions\":1,\"slides\":[{\"time\":2.0,\"pictures\":[\"886_balloon_m2.svg\"],\"times\":[],\"text\":\"fact_speech_855\"},{\"time\":2.0,\"pictures\":[\"885_balloon_m1.svg\"],\"times\":[],\"text\":\"fact_speech_856\"},{\"time\":4.0,\"pictures\":[\"885_balloon_m1.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"885_balloon_m1.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"885_balloon_m1.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"885_balloon_m1.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"885_balloon_m1.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"885_balloon_m1.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"886_balloon_m2.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"886_balloon_m2.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"886_balloon_m2.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"886_balloon_m2.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"886_balloon_m2.svg\"],\"times\":[],\"text\":null},{\"time\":4.0,\"pictures\":[\"886_balloon_m2.svg\"],\"times\":[],\"text\":null}],\"require\":\"random\",\"type\":\"EXERCISE\",\"label\":\"facts_label_833\",\"_id\":\"startSpeech_testFact2\",\"version\":0,\"dlc\":\"logopedia\"}";
        factList[1] = JsonConvert.DeserializeObject<Fact>(json2);
        return factList;
    }

    public override TextAsset TextAsset => _textAsset;

    /// <summary>
    /// Serializes the current _facts, which after FilterByProductsFactsObject holds only facts from
    /// available DLCs.
    /// </summary>
    public override void SetJson()
    {
        _json = JsonConvert.SerializeObject(_facts);
    }

    public override MongoDbData PersistentData => _facts;

    public override string Url => BASE_URL;

    /// <summary>
    /// Emits one entry per main image, per non-empty resource and per slide picture, each stamped
    /// with the fact's version and without deduplication. Example: a fact of version 3 with image
    /// "a", resources ["s1"] and one slide ["p1","p2"] yields 4 entries, all with version 3.
    /// </summary>
    public List<MongoDbData> GetResourceKeys()
    {
        List<MongoDbData> result = new();
        foreach (var fact in _facts.items)
        {
            if (!String.IsNullOrEmpty(fact.image))
                result.Add(new MongoDbData()
                {
                    _id = fact.image,
                    version = fact.version
                });
            result.AddRange(fact.resources
                .Where(image => !String.IsNullOrEmpty(image))
                .Select(s=> new MongoDbData()
                {
                    _id = s, 
                    version = fact.version
                }));
            if (fact.slides != null)
                result.AddRange(fact.slides
                    .Where(slide => slide.pictures.Length != 0)
                    .SelectMany((s) => s.pictures)
                    .Select(image => new MongoDbData()
                    {
                        _id = image,
                        version = fact.version
                    }));
        }
        return result;
    }

    /// <summary>
    /// Round-trips through JSON so the base Parse sees the text form. Afterwards the version is
    /// reset in editor builds, the data is marked updated and saved, and AfterDownload hands over
    /// to the picture repository. Card indexes are not rebuilt here.
    /// </summary>
    private void FinishDownLoad(FactsObject loadedFacts)
    {
        Parse(JsonConvert.SerializeObject(loadedFacts));

        if (VersionController.Instance.EditorVersion)
            ResetVersion();

        SetUpdated();
        Save();
        AfterDownload();
    }

    /// <summary>
    /// Sends one GET per logged-in product, to BASE_URL plus the product. All callbacks share
    /// loadedFacts and callbackCounter: the last response to finish triggers FinishDownLoad, always
    /// after a success but after a failure only if some items were gathered. With no products, no
    /// request is made.
    /// </summary>
    public override void DownLoad()
    {
        PreventLongDownLoad();

        var currentProducts = Authorization.AuthorizationController.Instance.AllLoggedInProducts.ToArray();

        FactsObject loadedFacts = new FactsObject();
        loadedFacts.items = new List<Fact>();
        int callbackCounter = currentProducts.Length;
        
        for (int i = 0; i < currentProducts.Length; i++)
        {
            string url = Url + currentProducts[i];
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<FactsObject>>(
                new Statistics.ApiCall<BaseResponse<FactsObject>>(url, Statistics.HttpMethod.GET, json =>
                {
                    var data = json.data;
                    // Union drops facts already gathered, using Fact equality, and keeps
                    // first-seen order.
                    loadedFacts.items = loadedFacts.items.Union(data.items).ToList();

                    if(--callbackCounter != 0)
                        return;

                    FinishDownLoad(loadedFacts);
                }, (resp, status) =>
                {
                    if (--callbackCounter == 0 && loadedFacts.items.Count > 0)
                        FinishDownLoad(loadedFacts);
                }), resp =>
                {
                    // Responses that fail CheckData are wrapped as not OK with null data instead
                    // of being deserialized.
                    return CheckData(resp)
                        ? BaseResponse<FactsObject>.WrapOk(JsonConvert.DeserializeObject<FactsObject>(resp))
                        : BaseResponse<FactsObject>.WrapNoOk(null);
                });
        }
    }
    
}
