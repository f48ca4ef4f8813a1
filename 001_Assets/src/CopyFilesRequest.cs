/// <summary>
/// Request holding a student id and its own copy of the image names array.
/// </summary>
[System.Serializable]
public class CopyFilesRequest
{
    public long student;
    public string[] images;

    public CopyFilesRequest(long id, string[] images)
    {
        this.student = id;
        this.images = new string[images.Length];
        images.CopyTo(this.images, 0);
    }
}
