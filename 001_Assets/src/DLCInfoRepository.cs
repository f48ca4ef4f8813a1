/*
 * Stores which DLCs the main product has, as a dictionary from DLC id to purchase data, and keeps
 * it in a per-id JSON file under persistent data. Awake creates the folder and builds the file
 * path, Start loads the stored data, and DownLoad replaces the dictionary with the server list,
 * saves it and marks the repository updated. The query methods report whether a DLC is listed and
 * whether its tier counts as free.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using static Statistics;
using Authorization;

public class DLCInfoRepository : NamedPersistable
{
    /// <summary>
    /// Starts empty so queries made before any load find nothing; Parse and DownLoad replace or
    /// refill it.
    /// </summary>
    public Dictionary<string, PurchaseData> PurchasesData { get; private set; } = new Dictionary<string, PurchaseData>();

    [SerializeField]
    TextAsset _textAsset;

    public override TextAsset TextAsset => _textAsset;

    [SerializeField]
    string id;

    private string _externalPath;

    private const string DLCINFO_PATH_WIN = "\\dlcinfo\\dlcinfo_";
    private const string DLCINFO_PATH_LIN = "/dlcinfo/dlcinfo_";
    private const string DLCINFO_DIR_WIN = "\\dlcinfo\\";
    private const string DLCINFO_DIR_LIN = "/dlcinfo/";
    private const string DLC = "/game/dlc/";

    public override string Path => _externalPath;
    public override string Id => id;
    /// <summary>
    /// The endpoint ends with the main product's id.
    /// </summary>
    public override string Url => DLC + AuthorizationController.Instance.MainProduct.Item1;

    private string GeneralPath
    {
        get { return Application.persistentDataPath + DLCINFO_DIR_LIN; }
    }

    private void Awake()
    {
        if (!Directory.Exists(GeneralPath))
        {
            Directory.CreateDirectory(GeneralPath);
        }
        // Example: id "x" gives persistentDataPath + "/dlcinfo/dlcinfo_x" + JSON_EXTENSION.
        _externalPath = Application.persistentDataPath + DLCINFO_PATH_LIN + id + JSON_EXTENSION;
    }

    void Start()
    {
        Load();
    }

    public override void SetJson()
    {
        _json = JsonConvert.SerializeObject(PurchasesData);
    }

    public override void Parse(string json)
    {
        // Null or empty text is ignored and the previous data is kept.
        if (!string.IsNullOrEmpty(json))
        {
            base.Parse(json);
            PurchasesData = JsonConvert.DeserializeObject<Dictionary<string, PurchaseData>>(json);
        }
    }

    public override void DownLoad()
    {
        statistics.SendInThreadPoolWithCustomParsing<BaseResponse<DlcResponse>>(
            new ApiCall<BaseResponse<DlcResponse>>(Url, HttpMethod.GET, (BaseResponse<DlcResponse> res) =>
            {
                // Clearing first means DLCs missing from the response disappear; for duplicate ids
                // the last one wins.
                PurchasesData.Clear();
                foreach (DlcData dlc in res.data.Items)
                {
                    PurchasesData[dlc.Id] = new PurchaseData(dlc);
                }
                SaveObject();
                SetUpdated();
            }, AuthorizationController.Instance.MainProduct.Item1),
            resp => BaseResponse<DlcResponse>.WrapOk(JsonConvert.DeserializeObject<DlcResponse>(resp))
            );
    }

    public bool IsPurchasesDataContainsDlc(string dlc)
    {
        if (PurchasesData.ContainsKey(dlc))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unlisted DLC; only tier 2 counts as free.
    /// </summary>
    public bool IsDlcFree(string dlc)
    {
        if (PurchasesData[dlc].tier == 2)
        {
            return true;
        }
        return false;
    }

    public bool IsDLcValidForTest(TestData test)
    {
        // Checks that the DLC is listed first, so IsDlcFree never looks up a missing key.
        if (IsPurchasesDataContainsDlc(test.dlc) && IsDlcFree(test.dlc))
        {
            return true;
        }
        return false;
    }
}
