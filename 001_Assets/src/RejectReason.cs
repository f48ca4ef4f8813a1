using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The moderator's review of a lesson or study: the comment, and whether the content was rejected
/// as forbidden or as trash. A review with either flag on counts as a rejection.
/// </summary>
[Serializable]
public class RejectReason
{
    private const string PUBLISHED = "published";
    private const string PUBLISHED_AFTER_REJECT = "published after reject";

    public string review;
    public bool forbidden;
    public bool trash;

    [JsonIgnore]
    public bool CheckRejected => forbidden || trash;

    [JsonConstructor]
    public RejectReason(string review, bool forbidden, bool trash)
    {
        this.review = review;
        this.forbidden = forbidden;
        this.trash = trash;
    }

    public RejectReason(RejectReason origin) : this(origin.review, origin.forbidden, origin.trash)
    {
    }

    /// <summary>
    /// Missing fields give an empty comment and no flags.
    /// </summary>
    public RejectReason(JObject jObject)
        : this(jObject.Value<string>("review") ?? "", jObject.Value<bool?>("forbidden") ?? false, jObject.Value<bool?>("trash") ?? false)
    {
    }

    public static RejectReason Empty()
    {
        return new RejectReason("", false, false);
    }

    public static RejectReason Published()
    {
        return new RejectReason(PUBLISHED, false, false);
    }

    public static RejectReason PublishedAfterReject()
    {
        return new RejectReason(PUBLISHED_AFTER_REJECT, false, false);
    }

    /// <summary>
    /// The flags that are on, then the comment, joined by ", "; an empty review gives "".
    /// </summary>
    public string RejectReasonAsString()
    {
        var parts = new List<string>();
        if (forbidden) parts.Add(nameof(forbidden));
        if (trash) parts.Add(nameof(trash));
        if (!string.IsNullOrEmpty(review)) parts.Add(review);
        return string.Join(", ", parts);
    }

    public override bool Equals(object obj)
    {
        return obj is RejectReason other && (review ?? "") == (other.review ?? "") && forbidden == other.forbidden && trash == other.trash;
    }

    public override int GetHashCode()
    {
        return (review ?? "").GetHashCode() ^ forbidden.GetHashCode() ^ (trash.GetHashCode() << 1);
    }
}
