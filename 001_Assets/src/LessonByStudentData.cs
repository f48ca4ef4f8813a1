/*
 * Pairs a lesson id with a student's id and name, using plain public fields set once by the
 * constructor.
 */
using UnityEngine;

public class LessonByStudentData
{
    public long lesson;
    public long studentId;
    public string studentName;

    public LessonByStudentData(long lesson, long studentId, string studentName)
    {
        this.lesson = lesson;
        this.studentId = studentId;
        this.studentName = studentName;
    }
}
