/*
 * Publish request that also carries a reject reason, passed through the base, and a flag for
 * moving a draft to content.
 */
using System.Collections.Generic;

public class NCLPublishRequest : ReviewedPublishRequest
{
    public bool draftToContent;

    public NCLPublishRequest(
        long id,
        bool personal,
        bool draftToContent,
        RejectReason rejectReason,
        HashSet<string> products
    ) : base(id, personal, rejectReason,products)
    {
        this.draftToContent = draftToContent;
    }
}
