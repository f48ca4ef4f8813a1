/*
 * Base login payload holding credentials, product name and device hardware; registration requests
 * extend it.
 */
using System;
using UnityEngine;

[Serializable]
public class LoginRequest
{
    [SerializeField]
    internal string username;
    [SerializeField]
    internal string password;
    [SerializeField]
    internal string product;
    [SerializeField]
    internal Hardware hardware;
}
