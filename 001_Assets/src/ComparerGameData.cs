/// <summary>
/// Compares the save kept on this device with the one received with new settings: where the local
/// progress is ahead, it is kept. A product's game data that is further along (GameData.CompareTo)
/// and a card of a higher level replace their copies in the received save; what the received save
/// does not hold is not added back.
/// </summary>
public class ComparerGameData : IComparerGameData
{
    public void CompareSaves(GameDataContainer oldDataContainer, GameDataContainer dataContainer)
    {
        foreach (var oldGameData in oldDataContainer.GameDatas)
        {
            var newGameData = dataContainer.GetGameData(oldGameData._id);
            if (newGameData != null && oldGameData.CompareTo(newGameData) > 0)
            {
                dataContainer.UpdateGameData(oldGameData);
            }
        }

        foreach (var oldCard in oldDataContainer.Cards)
        {
            var newCard = dataContainer.GetCard(oldCard._id);
            if (newCard != null && oldCard.version > newCard.version)
            {
                dataContainer.UpdateCard(oldCard);
            }
        }
    }
}
