/*
 * Serializable entry holding a picture URL, a store URL and a description.
 */
using UnityEngine;

[System.Serializable]
public class Vitrine : MongoDbData
{
    [SerializeField] internal string pictureUrl;    
    [SerializeField] internal string storeUrl;
    [SerializeField] internal string description;
}
