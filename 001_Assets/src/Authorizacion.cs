/*
 * Serializable data shapes: a request holding one token string, and a license record adding value,
 * details and delay strings plus "ok"/"fail" constants.
 */
using Firebase;
using Firebase.Auth;
using Firebase.Firestore;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Networking;


[Serializable]
public class TokenRequest
{
    [SerializeField]
    internal string token;
}

[Serializable]
public class LicenseResponse : LocalLicenseRecord
{
    public const string OK = "ok";
    public const string FAIL = "fail";

    [SerializeField]
    internal string value;

    [SerializeField]
    internal string details;

    [SerializeField]
    internal string delay;
}
