/*
 * Serializable request naming a class and the pupil ids to add to it. Both constructors fill the
 * students list, either from one id or by copying a sequence, and both set classId.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class AddPupilToClassRequest
{
    [SerializeField]
    internal long student;

    [SerializeField]
    internal List<long> students;

    [SerializeField]
    internal long classId;

    public AddPupilToClassRequest(long student, long classId)
    {
        students = new List<long>() { student };
        this.classId = classId;
    }

    public AddPupilToClassRequest(IEnumerable<long> students, long classId)
    {
        this.students = new List<long>(students);
        this.classId = classId;
    }
}
