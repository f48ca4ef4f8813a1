/*
 * Base for tab group data that also carries a filter type from the enum T, given at construction.
 */
using System;
using Assets.Scripts.CL.UI;

namespace CL.UI.Filters
{
    public abstract class DataWithFilterType<T> : TabGroupData where T : Enum
    {
        public T FilterType;

        protected DataWithFilterType(string id, string groupLabel, T filterType) : base(id, groupLabel)
        {
            FilterType = filterType;
        }
    }
}
