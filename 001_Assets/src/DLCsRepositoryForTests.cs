/*
 * Test version of the DLC repository. It registers itself as the shared instance, fetches the full
 * DLC list through the test statistics client, and fills DLCsData. Each product's content is
 * decoded as Base64 UTF-8 JSON.
 */
using Assets.Scripts.Home_edition.StatisticsServer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

public class DLCsRepositoryForTests : DLCsRepository
{

    public void Init()
    {
        Instance = this;
    }

    public Dictionary<string, FullDrasavoProduct> GetUserDlcs()
    {
        DownLoad();
        return DLCsData;
    }

    public override void DownLoad()
    {
        DrasavoProduct[] dlcs = JsonConvert.DeserializeObject<DrasavoProduct[]>(
            StatisticsForTest.statisticsForTest.SendGet(StatisticsForTest.statisticsForTest.BASE_URL + GET_ALL_DLC));

        foreach (DrasavoProduct dlc in dlcs)
        {
            // Entries are keyed by id, so a repeated id overwrites the earlier entry.
            DLCsData[dlc.id] = new FullDrasavoProduct(dlc, JsonConvert.DeserializeObject<DrasavoProductContent>(Encoding.UTF8.GetString(Convert.FromBase64String(dlc.content))));
        }
    }
}
