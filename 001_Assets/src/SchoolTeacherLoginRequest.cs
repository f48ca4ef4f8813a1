/*
 * Adds the isTeacher flag that the school login factory sets.
 */
using System;
using UnityEngine;

[Serializable]
public class SchoolTeacherLoginRequest : SchoolLoginRequest
{
    [SerializeField]
    internal bool isTeacher;
}
