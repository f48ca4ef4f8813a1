/*
 * Base paging fields for lesson search requests. Status names are kept as string constants that
 * match the Status enum, and the recommended page size is 99.
 */
using System;
using UnityEngine;

    [Serializable]
    public class BaseSearchLessonsRequest
    {
        [Serializable]
        public enum Status
        {
            initial,
            reviewed,
            updated,
            all
        }

        [SerializeField]
        internal int limit;
        [SerializeField]
        internal long offset;

        public const string INITIAL = "initial";
        public const string REVIEWED = "reviewed";
        public const string UPDATED = "updated";
        public const string ALL = "all";
        
        public const int RECOMMENDED_LIMIT = 99;
        
        /// <summary>
        /// The parameters come offset first, then limit, the reverse of the field order.
        /// </summary>
        public BaseSearchLessonsRequest(long offset, int limit)
        {
            this.limit = limit;
            this.offset = offset;
        }
    }
