/*
 * Registration payload that extends the login fields with a birthday, an isNew flag, social
 * network ids and a language.
 */
using System;
using UnityEngine;

[Serializable]
public class RegisterInternationalRequest : LoginRequest
{
    [SerializeField]
    internal string birthDay;
    
    [SerializeField]
    internal bool isNew;
    
    [SerializeField]
    internal string facebook;
    [SerializeField]
    internal string vk;
    [SerializeField]
    internal string ok;
    [SerializeField]
    internal string language;
}
