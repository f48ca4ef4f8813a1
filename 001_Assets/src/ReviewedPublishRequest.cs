/*
 * Publish request with a reject reason, which is stored in the field named review.
 */
using System.Collections.Generic;

public class ReviewedPublishRequest : PublishRequest
{
    public RejectReason review;

    public ReviewedPublishRequest(
        long id,
        bool personal,
        RejectReason rejectReason,
        HashSet<string> products
    ) : base(id, personal, products)
    {
        review = rejectReason;
    }
}
