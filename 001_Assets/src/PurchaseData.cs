using Newtonsoft.Json;
using System;
using System.Text;
using UnityEngine;


/// <summary>
/// Represents PURCHASE-container
/// </summary>
[Serializable]
public class PurchaseData : MongoDbData
{
    /// <summary>
    /// Summ of purchase
    /// </summary>
    public string price;
    /// <summary>
    /// Flag: if user is purchasing content or loading already purchased content
    /// </summary>
    public bool purchasingProduct;
    /// <summary>
    /// Represents serialized DLC-data
    /// </summary>
    public ContentDlcData contentDlcData;
    /// <summary>
    /// Flag if this content archived or not
    /// </summary>
    public bool archived;
    /// <summary>
    /// String of included ids separated by commas
    /// </summary>
    public string included;
    /// <summary>
    /// User-owner of DLC
    /// </summary>
    public string owner;
    /// <summary>
    /// Tier 0-3
    /// </summary>
    public int tier;

    /// <summary>
    /// Create PURCHASE-container data
    /// </summary>
    /// <param name="dlcData">DLC data</param>
    public PurchaseData(DlcData dlcData)
    {
        // Price and purchasingProduct are not set here and keep their defaults, null and false.
        _id = dlcData.Id;
        tier = dlcData.Tier;
        archived = dlcData.Archived;
        included = dlcData.Included;
        owner = dlcData.Owner;

        // Content arrives as Base64 of UTF-8 JSON; a malformed string makes
        // Convert.FromBase64String throw and the container is not built.
        contentDlcData = new ContentDlcData(
            JsonUtility.FromJson<ContentDlcData>(
                Encoding.UTF8.GetString(
                    Convert.FromBase64String(
                        dlcData.Content))));

    }

    /// <summary>
    /// Create PURCHASE-container data
    /// </summary>
    /// <param name="price"></param>
    /// <param name="purchasingProduct"></param>
    /// <param name="contentDlcData"></param>
    /// <param name="archived"></param>
    /// <param name="included"></param>
    /// <param name="owner"></param>
    /// <param name="tier"></param>
    [JsonConstructor]
    public PurchaseData(string price, bool purchasingProduct, ContentDlcData contentDlcData, bool archived, string included, string owner, int tier)
    {
        // Used by Newtonsoft.Json when deserializing; _id is not among the parameters and is not
        // set here.
        this.price = price;
        this.purchasingProduct = purchasingProduct;
        this.contentDlcData = contentDlcData;
        this.archived = archived;
        this.included = included;
        this.owner = owner;
        this.tier = tier;
    }
    /// <summary>
    /// Serialized DLC-data
    /// </summary>
    [Serializable]
    public class ContentDlcData
    {
        /// <summary>
        /// Name of DLC
        /// </summary>
        public string name;
        /// <summary>
        /// Thumbnail image path
        /// </summary>
        public string thumbnail;
        /// <summary>
        /// Description of DLC
        /// </summary>
        public string description;
        /// <summary>
        /// Image path
        /// </summary>
        public string image;
        /// <summary>
        /// Id of client product from cloud database
        /// </summary>
        public string product;

        /// <summary>
        /// Create DLC-container
        /// </summary>
        /// <param name="data"></param>
        public ContentDlcData(ContentDlcData data)
        {
            // Copies the fields one by one so the container does not share the instance produced
            // by JsonUtility.
            name = data.name;
            description = data.description;
            image = data.image;
            product = data.product;
            thumbnail = data.thumbnail;
        }

        
        /// <summary>
        /// Create DLC-container
        /// </summary>
        /// <param name="name"></param>
        /// <param name="thumbnail"></param>
        /// <param name="description"></param>
        /// <param name="image"></param>
        /// <param name="product"></param>
        [JsonConstructor]
        public ContentDlcData(string name, string thumbnail, string description, string image, string product)
        {
            // Parameter order here differs from the assignment order; Newtonsoft.Json matches
            // parameters by name.
            this.name = name;
            this.description = description;
            this.image = image;
            this.product = product;
            this.thumbnail = thumbnail;
        }
    }
}
