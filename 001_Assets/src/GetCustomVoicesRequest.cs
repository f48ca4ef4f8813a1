/*
 * Serializable request payload holding a language and a list of ids; the constructor stores the
 * given list reference as is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class GetCustomVoicesRequest
{
    [SerializeField] internal string language;
    [SerializeField] internal List<string> ids;

    public GetCustomVoicesRequest( string language, List<string> ids )
    {
        this.language = language;
        this.ids      = ids;
    }
}
