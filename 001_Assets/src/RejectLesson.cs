/// <summary>
/// Publish request for a lesson that also carries a rejection reason in its review field.
/// </summary>
public class RejectLesson : PublishRequest
{
    public RejectReason review;

    public RejectLesson(long lessonId, bool personal, RejectReason rejectReason, System.Collections.Generic.HashSet<string> products) : base (lessonId, personal, products)
    {
        review = rejectReason;
    }
}
