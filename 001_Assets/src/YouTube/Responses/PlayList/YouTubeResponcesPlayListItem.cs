/*
 * Serializable structs that mirror the JSON of a YouTube Data API playlistItems response, nested
 * from the page down to each item's snippet, thumbnails, content details and status. Field names
 * match the JSON keys, which is why they are lowercase and why default needs the @ escape.
 */
using UnityEngine;
using System;

namespace YouTube.Responses.PlayList
{
    [Serializable]
    public struct PlaylistItemsResponse
    {
        public string kind;
        public string etag;
        /// <summary>
        /// Cursors for requesting the next and previous pages; the next token is absent on the last
        /// page.
        /// </summary>
        public string nextPageToken;
        public string prevPageToken;
        public PageInfo pageInfo;
        public PlayListItem[] items;
    }

    [Serializable]
    public struct PlayListItem
    {
        public string kind;
        public string etag;
        public string id;
        public uint position;
        public VideoSnippet snippet;
        public ContentDetails contentDetails;
        public Status status;
    }

    [Serializable]
    public struct VideoSnippet
    {
        public DateTime publishedAt;
        public string channelId;
        public string title;
        public string description;
        public Thumbnails thumbnails;
        public string channelTitle;
        public string playlistId;
        public uint position;
        public string videoOwnerChannelTitle;
        public string videoOwnerChannelId;
    }

    [Serializable]
    public struct Thumbnails
    {
        public Icon @default;
        public Icon medium;
        public Icon high;
        public Icon standard;
        public Icon maxres;
    }

    [Serializable]
    public struct Icon
    {
        public string url;
        public uint width;
        public uint height;
    }
    
    [Serializable]
    public struct ContentDetails
    {
        public string videoId;
        public string videoPublishedAt;
    }
    
    [Serializable]
    public struct Status
    {
        public string privacyStatus;
    }

    [Serializable]
    public struct PageInfo
    {
        /// <summary>
        /// totalResults counts the whole playlist, while resultsPerPage is the size of one page.
        /// </summary>
        public int totalResults;
        public int resultsPerPage;
    }
}
