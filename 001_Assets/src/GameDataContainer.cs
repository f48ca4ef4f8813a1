/*
 * Holds one save's player profile, one GameData per product and the list of collected cards, built
 * either fresh from product names or from a parsed JSON object. Card lookups match _id with linear
 * searches over the cards list. AddFact creates a missing card or raises the level of an existing
 * one, and a newly created card bumps the progress of each matching theme in the current product's
 * GameData. Theme, card-progress and additional-data methods read
 * SaveController.Instance.CurrentProduct, so that product needs an entry in listGameData,
 * otherwise GetGameData returns null and those calls throw.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class GameDataContainer
{
    #region JSON fields

    /// <summary>
    /// JsonProperty makes Newtonsoft write these private fields, while the public getters are
    /// JsonIgnore so each value is written once; the names "playerData", "listGameData" and "cards"
    /// must match the keys the JObject constructor reads, or a saved file loads back empty.
    /// </summary>
    [JsonProperty] private PlayerData playerData;
    [JsonProperty] private List<GameData> listGameData;
    [JsonProperty] private List<CardsData> cards;

    #endregion

    #region Getters

    [JsonIgnore]
    public PlayerData PlayerData
    {
        get => playerData;
        private set => playerData = value;
    }

    [JsonIgnore]
    public List<GameData> GameDatas => listGameData;

    [JsonIgnore]
    public List<CardsData> Cards => cards;
    
    #endregion

    
    
    /// <summary>
    /// Returns the first GameData whose _id equals the product, or null when there is none.
    /// </summary>
    public GameData GetGameData(string product)
    {
        return listGameData.Find(data => data._id == product);
    }
    public CardsData GetCard(string cardId) {
        var indexCard = cards.FindIndex(data => data._id == cardId);
        if (indexCard > -1) {
            return cards[indexCard];        
        }
        
        return null;
    }
    public bool ContainsCardsInSave(string cardId) => cards.Any(data => data._id == cardId);

    /// <summary>
    /// A fresh save gets default player data, no cards, and one GameData per product name from
    /// GameData.GetStart, in the given order; repeated names give repeated entries, of which
    /// GetGameData finds only the first.
    /// </summary>
    public static GameDataContainer GetStart(List<string> productNames)
    {
        return new GameDataContainer(productNames);
    }

    private GameDataContainer(List<string> productNames)
    {
        this.playerData = PlayerData.GetDefaultPlayerData();
        this.cards = new List<CardsData>();
        this.listGameData = productNames.Select(GameData.GetStart).ToList();
    }

    /// <summary>
    /// A missing "playerData" key falls back to the defaults, and a missing "cards" or
    /// "listGameData" array gives an empty list, so a partial save still loads.
    /// </summary>
    [JsonConstructor]
    public GameDataContainer(JObject jObject)
    {
        playerData = jObject.Value<JObject>("playerData") == null ? PlayerData.GetDefaultPlayerData() : new PlayerData(jObject.Value<JObject>("playerData"));
        cards = (jObject.Value<JArray>("cards") ?? new JArray()).Select(obj => new CardsData(obj)).ToList();
        listGameData = new List<GameData>();
        var listGameDataArray = jObject.Value<JArray>("listGameData");
        if (listGameDataArray != null)
            listGameData = listGameDataArray.Select(obj => new GameData(obj)).ToList();
    }

    #region Setters

    public void SetNickname(string nickName)
    {
        playerData.nickname = nickName;
    }

    public void SetAvatar(Avatar avatar)
    {
        playerData.avatar = avatar;
    }

    /// <summary>
    /// Copies the list, so later changes to the caller's list do not reach the save; the CardsData
    /// objects themselves are shared.
    /// </summary>
    public void SetNewCardsList(List<CardsData> newDictionary)
    {
        cards = new List<CardsData>(newDictionary);
    }

    #endregion

    #region Cleaners

    public void ClearCards()
    {
        cards.Clear();
    }

    public void ClearGameDatas()
    {
        listGameData.Clear();
    }

    #endregion

    #region Getters Data by Tag

    /// <summary>
    /// Filters by ThemeViewController.Instance.CurrentTheme when one is set; otherwise it returns
    /// the live Cards list rather than a copy, so changing the result changes the save.
    /// </summary>
    [JsonIgnore]
    public List<CardsData> ReceiveCardsByCurrentTag {
        get {
            if (!string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme)) {
                return GetCardsByTag(ThemeViewController.Instance.CurrentTheme);
            }
            else {
                return Cards;
            }
        }
    }

    /// <summary>
    /// Builds a new list of the cards whose tags contain the tag; every card needs non-null tags
    /// for this to run.
    /// </summary>
    public List<CardsData> GetCardsByTag(string tag) {
        return Cards.Where(card => card.tags.Contains(tag)).ToList();
    }

    #endregion

    #region Teacher Methods of Cards

    /// <summary>
    /// Hands out a CardsDataSnapshot converted from the stored card instead of the card itself;
    /// data stays default when the id is absent.
    /// </summary>
    public bool HasCardInSave(string id, out CardsDataSnapshot data) {
        data = default;
        
        if (HasCardInSave(id, out CardsData dataCard)) {
            data = dataCard;
            return true;
        }
                
        return false;
    }
    /// <summary>
    /// Told apart from the public overload only by the out parameter type; it returns the stored
    /// instance so callers can change it in place.
    /// </summary>
    private bool HasCardInSave(string id, out CardsData data) {
        data = null;
        
        var indexCard = cards.FindIndex(card => card._id == id);
        if (indexCard == -1) {
            return false;
        }
        
        data = cards[indexCard];
        
        return true;
    }
    
    /// <summary>
    /// A first-time fact becomes an Earned card at level 1 with the fact's tags and _id, and is
    /// counted into theme progress once; a repeated fact only increments version. Adding the same
    /// fact three times leaves one card with version 3 and theme progress raised once.
    /// </summary>
    public CardsDataSnapshot AddFact(Fact fact) {
        if (!HasCardInSave(fact._id, out CardsData cardData)) { //If the player doesn't have this fact
            cardData = new CardsData(CardsState.Earned, fact.tags, "01/01/2000 12:00:00 AM", fact._id, 1, 0);
            cards.Add(cardData);
            AddThemeProgres(cardData);
        }
        else { //If there is
            cardData.version++; //Increase the level
        }
        
        return cardData;
    }

    /// <summary>
    /// Increments quantity for each tag of the card for which GetThemeIndex returns an index, and
    /// skips tags that return -1; UnlockTheme counts the already saved cards when it adds a theme,
    /// which covers cards earned before the theme was added.
    /// </summary>
    private void AddThemeProgres(CardsData card) {
        var gameData = GetGameData(SaveController.Instance.CurrentProduct);
        var tags = card.tags;
        
        // The loop variable called tag holds the theme index into themsProgress, not the tag text.
        foreach (var tag in tags.Select(tag => new {tag, indexTheme = gameData.GetThemeIndex(tag)}).Where(a => a.indexTheme > -1).Select(a => a.indexTheme))
        {
            gameData.themsProgress[tag].quantity++;
        }
    }

    /// <summary>
    /// Replaces the stored card that has the same _id; null input or an unknown _id is ignored, so
    /// this never adds a card.
    /// </summary>
    public void UpdateCard(CardsData newCardsData)
    {
        if (newCardsData == null)
            return;
        var cardIndex = cards.FindIndex(card => card._id == newCardsData._id);

        if (cardIndex > -1)
            cards[cardIndex] = newCardsData;
    }
    
    /// <summary>
    /// Replaces the GameData with the same _id; null input or an unknown _id is ignored, so this
    /// never adds an entry.
    /// </summary>
    public void UpdateGameData(GameData newGameData)
    {
        if (newGameData == null)
            return;
        var gameDataIndex = listGameData.FindIndex(data => data._id == newGameData._id);

        if (gameDataIndex > -1)
            listGameData[gameDataIndex] = newGameData;
    }

    /// <summary>
    /// Logs an error and leaves the save unchanged when no card has this id.
    /// </summary>
    public void UpdateListeningCountCard(string id) {
        if (!HasCardInSave(id, out CardsData data)) {
            Debug.LogError("Not Found Card in Save " + id);
            return;
        }
        data.listeningCount++;
    }

    #endregion

    #region Theme Methods

    /// <summary>
    /// Adds a theme entry to the current product's themsProgress, seeded with the number of saved
    /// cards already tagged with the theme; calling it twice for one theme adds a second entry.
    /// </summary>
    public void UnlockTheme(string theme) {
        var gameData = GetGameData(SaveController.Instance.CurrentProduct);
        var openCardsCount = GetOpenCardsCount(theme);
        gameData.themsProgress.Add(new ThingData(theme, openCardsCount));
    }
    
    /// <summary>
    /// Counts the cards in the save tagged with the theme, as AddThemeProgres would have counted
    /// them one by one.
    /// </summary>
    private int GetOpenCardsCount(string theme) {
        return Cards.Count(data => data.tags.Contains(theme));
    }

    #endregion
    #region Work with AdditionalData

    /// <summary>
    /// Both methods pass through to the current product's GameData.
    /// </summary>
    public string GetAdditionalDataJSON() {
        return GetGameData(SaveController.Instance.CurrentProduct).GetAdditionalDataJSON();
    }
    
    public void SetAdditionalDataJSON(string newJSON) {
        GetGameData(SaveController.Instance.CurrentProduct).SetAdditionalDataJSON(newJSON);
    }
    #endregion
}
