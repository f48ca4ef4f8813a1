/*
 * Serializable payload carrying a teacher's username, password, display name and an isNew flag.
 */
using System;
using UnityEngine;

[Serializable]
public class AddTeacherRequest
{
    [SerializeField]
    internal string username;
    
    [SerializeField]
    internal string password;
    
    [SerializeField]
    internal string name;
    
    [SerializeField]
    internal bool isNew;
}
