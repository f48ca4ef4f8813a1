/*
 * Lesson search request for moderators that adds a personal flag and a status string to the paging
 * fields. The four factory methods differ only in the status they set, each taken from a base
 * string constant. All of them ask for RECOMMENDED_LIMIT (99) results starting from the given
 * offset.
 */
using System;
using UnityEngine;

[Serializable]
public class ModeratorSearchRequest : BaseSearchLessonsRequest
    {
        [SerializeField]
        internal bool personal;
        [SerializeField]
        internal string status;

        /// <summary>
        /// Status is free text here; only the factories keep it within the base constants.
        /// </summary>
        public ModeratorSearchRequest(bool personal, string status, long offset, int limit) : base(offset, limit)
        {
            this.personal = personal;
            this.status = status;
        }

        public static ModeratorSearchRequest InitialLessonsSearchRequest(bool personal, long offset)
        {
            return new ModeratorSearchRequest(
                personal: personal,
                status: INITIAL,
                offset: offset,
                limit: RECOMMENDED_LIMIT
            );
        }

        public static ModeratorSearchRequest ReviewedLessonsSearchRequest(bool personal, long offset)
        {
            return new ModeratorSearchRequest(
                personal: personal,
                status: REVIEWED,
                offset: offset,
                limit: RECOMMENDED_LIMIT
            );
        }

        public static ModeratorSearchRequest UpdatedLessonsSearchRequest(bool personal, long offset)
        {
            return new ModeratorSearchRequest(
                personal: personal,
                status: UPDATED,
                offset: offset,
                limit: RECOMMENDED_LIMIT
            );
        }

        public static ModeratorSearchRequest AllLessonsSearchRequest(bool personal, long offset)
        {
            return new ModeratorSearchRequest(
                personal: personal,
                status: ALL,
                offset: offset,
                limit: RECOMMENDED_LIMIT
            );
        }
    }
