/*
 * Request holding an id and its own copy of a lesson id array, so later changes to the caller's
 * array do not affect it.
 */
using UnityEngine;

[System.Serializable]
public class MoveLessonRequest
{
    [SerializeField]
    internal long id;
    [SerializeField]
    internal long[] lessons;

    public MoveLessonRequest(long id, long[] lessons)
    {
        this.id = id;
        this.lessons = new long[lessons.Length];
        lessons.CopyTo(this.lessons, 0);
    }
}
