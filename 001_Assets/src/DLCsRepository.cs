/*
 * Keeps a catalogue of DLC records keyed by id, plus the ids the signed-in user owns, and answers
 * which products each DLC unlocks and whether it is usable. Awake sets up the singleton, chooses
 * an availability checker, loads saved data and subscribes to authorization. DownLoad refreshes
 * the catalogue from the server and saves it, and Parse fills it from saved JSON. Once
 * authorization completes, the owned-id list is fetched. Lookups for a DLC also include the
 * products of the DLC named in its product.included field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Authorization;
using Newtonsoft.Json;
using static Statistics;
using UnityEngine;

public class DLCsRepository : EncodedPersistable
{
    [SerializeField]
    private TextAsset textAsset;

    private const string MY_DLC = "/game/dlc/my";
    protected const string GET_ALL_DLC = "/pub/admin/dlc";
    private const string PATH_WIN = "\\dlcs.json";
    private const string PATH_LIN = "/dlcs.json";

    public List<string> MyDLCs { get; private set; } = new List<string>();
    public Dictionary<string, FullDrasavoProduct> DLCsData { get; protected set; } = new Dictionary<string, FullDrasavoProduct>();

    public static DLCsRepository Instance { get; protected set; }

    private IAvailabilityChecker availabilityChecker;

    private string externalPath;

    /// <summary>
    /// The first instance becomes Instance. A later one is destroyed unless
    /// PreloaderContent.outOfAccount is set, in which case it replaces the current one. Each
    /// completed run adds one more AuthorizeCompleted subscription.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            Instance = this;
        }

        externalPath = Application.persistentDataPath + PATH_LIN;
        SetAvailabilityInitializer();
        Load();
        AuthorizationController.Instance.AuthorizeCompleted += GetDlcsForCurrentUser;
    }

    /// <summary>
    /// Runs the same singleton check, so when called on the current Instance it destroys this
    /// object unless PreloaderContent.outOfAccount is set.
    /// </summary>
    public void ManualAwake()
    {
        Awake();
    }

    private void SetAvailabilityInitializer()
    {
        // Availability is treated as always granted only for a Taldania build on Android with
        // SimulationSensors on.
        bool isSimulation = VersionController.Instance.Build == Build.Taldania
            && VersionController.Instance.Platform == Platform.Android
            && VersionController.Instance.SimulationSensors;
        availabilityChecker = isSimulation ? new NaurashaAndroidSimulationChecker() : new DefaultChecker();
    }

    public override string Path
    {
        get
        {
            return externalPath;
        }
    }

    public override TextAsset TextAsset
    {
        get
        {
            return textAsset;
        }
    }

    public override MongoDbData PersistentData { get; }

    public override string Url
    {
        get
        {
            return GET_ALL_DLC;
        }
    }

    public override void SetJson()
    {
        _json = JsonConvert.SerializeObject(DLCsData);
    }

    /// <summary>
    /// Deserializes the Json property after base.Parse has run, not the raw argument. A null result
    /// keeps the previous DLCsData.
    /// </summary>
    public override void Parse(string json)
    {
        base.Parse(json);
        Dictionary<string, FullDrasavoProduct> newData = JsonConvert.DeserializeObject<Dictionary<string, FullDrasavoProduct>>(Json);
        if (newData != null)
        {
            DLCsData = newData;
        }
        else
        {
            Debug.LogError("Critical error! DLCs.json is empty!");
        }
    }

    private void GetDlcsForCurrentUser()
    {
        ApiCall<BaseResponse<List<string>>> call = new ApiCall<BaseResponse<List<string>>>(MY_DLC, HttpMethod.GET, (BaseResponse<List<string>> resp) =>
        {
            MyDLCs = resp.data;
        });

        // The custom parser removes duplicate ids, so a response of ["a","b","a"] becomes
        // ["a","b"] in MyDLCs.
        statistics.SendInThreadPoolWithCustomParsing(call, (string resp) =>
            BaseResponse<List<string>>.WrapOk(JsonUtilityWrapper.GetJsonList<string>(resp).Distinct().ToList()));
    }

    public override void DownLoad()
    {
        ApiCall<BaseResponse<DrasavoProduct[]>> call = new ApiCall<BaseResponse<DrasavoProduct[]>>(Url, HttpMethod.GET, (BaseResponse<DrasavoProduct[]> resp) =>
        {
            foreach (DrasavoProduct product in resp.data)
            {
                // Each product's content field is Base64 of UTF-8 JSON, which is decoded into
                // DrasavoProductContent. Entries are written by id, so ids missing from the
                // response stay in DLCsData.
                DLCsData[product.id] = new FullDrasavoProduct(product, JsonConvert.DeserializeObject<DrasavoProductContent>(Encoding.UTF8.GetString(Convert.FromBase64String(product.content))));
            }

            // The merged catalogue is saved before it is marked updated.
            SaveObject();
            SetUpdated();
        });

        statistics.SendInThreadPoolWithCustomParsing(call, (string resp) =>
            BaseResponse<DrasavoProduct[]>.WrapOk(JsonConvert.DeserializeObject<DrasavoProduct[]>(resp))
        );
    }

    public string[] GetProductsForDlc(string dlc)
    {
        if (!string.IsNullOrEmpty(dlc) && DLCsData.ContainsKey(dlc))
        {
            List<string> productsList = new List<string>();
            // The included DLC's products come first. If "B" includes "A", A has [p1] and B has
            // [p2], the result is [p1, p2].
            if(!string.IsNullOrWhiteSpace(DLCsData[dlc].product.included))
            {
                productsList.AddRange(DLCsData[DLCsData[dlc].product.included].content.product);
            }
            productsList.AddRange(DLCsData[dlc].content.product);
            return productsList.ToArray();
        }

        // An empty or unknown id gives a one-element array holding an empty string, not an empty
        // array.
        return new string[] { string.Empty };
    }

    public bool CheckAvailabilityContent(string dlc)
    {
        return availabilityChecker.IsAvailable(dlc);
    }

    public Dictionary<StatisticsProduct, List<string>> GetDlcsForProducts(StatisticsProduct[] products)
    {
        // Each product is keyed together with its string form, which is what DLC content lists
        // store. Repeated products make ToDictionary throw.
        Dictionary<(StatisticsProduct statProduct, string stringValue), List<string>> tempDict = products
            .ToDictionary(statProduct => (statProduct, statProduct.ToStringEnum()), _ => new List<string>());
        
        foreach (var pair in DLCsData)
        {
            foreach (var prdct in tempDict.Where(prdct =>
                         pair.Value.content.product.Contains(prdct.Key.stringValue) ||
                         (!string.IsNullOrWhiteSpace(pair.Value.product.included) &&
                          DLCsData[pair.Value.product.included].content.product.Contains(prdct.Key.stringValue))))
            {
                prdct.Value.Add(pair.Key);
                // Each DLC is added to one product only, the first match in enumeration. With
                // products [X, Y] and a DLC listing both, only X gets it.
                break;
            }
        }

        return tempDict.ToDictionary(pair => pair.Key.statProduct, pair => pair.Value);
    }

    private class DefaultChecker : IAvailabilityChecker
    {
        /// <summary>
        /// Null or empty ids count as available. Otherwise a licensed product in the DLC, or
        /// failing that in its included DLC, is needed. With no licensed product and no included
        /// DLC in the data, the result is false.
        /// </summary>
        public bool IsAvailable(string dlc)
        {
            if (!string.IsNullOrEmpty(dlc))
            {
                if (!DLCsRepository.Instance.DLCsData[dlc].content.product.Any(product => AuthorizationController.Instance.LicenseAvailable(product)))
                {
                    string included = DLCsRepository.Instance.DLCsData[dlc].product.included;
                    if (!string.IsNullOrEmpty(included) && DLCsRepository.Instance.DLCsData.TryGetValue(included, out FullDrasavoProduct val))
                    {
                        return val.content.product.Any(product => AuthorizationController.Instance.LicenseAvailable(product));
                    }

                    return false;
                }
            }

            return true;
        }
    }

    private class NaurashaAndroidSimulationChecker : IAvailabilityChecker
    {
        public bool IsAvailable(string dlc)
        {
            return true;
        }
    }

    private interface IAvailabilityChecker
    {
        bool IsAvailable(string dlc);
    }
}
