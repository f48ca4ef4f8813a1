/*
 * Carries a class id and a lesson id as Unity-serialized fields, both set once by the constructor.
 */
using UnityEngine;

[System.Serializable]
public class AddLessonToClassRequest
{
    
    [SerializeField]
    internal long id;
    [SerializeField]
    internal long lesson;

    public AddLessonToClassRequest(long id, long lesson)
    {
        this.id = id;
        this.lesson = lesson;
    }
}
