/*
 * Teacher record keyed by the teacher string, which is exposed as Email. Equals and GetHashCode
 * use only that key, so renaming through SetName leaves equality and hash unchanged.
 */
using UnityEngine;

[System.Serializable]
public class TeacherData
{
    [SerializeField] private string teacher;
    [SerializeField] private string name;

    public TeacherData(string teacher, string name)
    {
        this.teacher = teacher;
        this.name = name;
    }

    public TeacherData(TeacherData data)
    {
        teacher = data.teacher;
        name = data.name;
    }

    public string Email => teacher;
    public string Name => name;

    public void SetName(string newName)
    {
        name = newName;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (!(obj is TeacherData teacher)) return false;

        return teacher.teacher == this.teacher;
    }

    public override int GetHashCode()
    {
        return teacher.GetHashCode();
    }
}
