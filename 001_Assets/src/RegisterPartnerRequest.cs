/*
 * Partner registration payload that adds name, organization, position, phone and an isNew flag to
 * the login fields.
 */
using System;
using UnityEngine;

[Serializable]
public class RegisterPartnerRequest : LoginRequest
{
    [SerializeField]
    internal string name;
    
    [SerializeField]
    internal string organization;
    
    [SerializeField]
    internal string position;
    
    [SerializeField]
    internal string phone;

    [SerializeField]
    internal bool isNew;
}
