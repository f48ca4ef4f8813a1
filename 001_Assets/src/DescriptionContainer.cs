/*
 * Serializable record holding a list of description entries, which Items returns as the same list
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DescriptionContainer : MongoDbData
{
    [SerializeField]
    public List<DescriptionData> items;
    public List<DescriptionData> Items => items;
}
