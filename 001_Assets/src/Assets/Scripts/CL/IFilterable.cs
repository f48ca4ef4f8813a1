/*
 * Receives the list of file entry types that a filter currently enables.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public interface IFilterable
    {
        void OnFilterChanged(List<FileListEntryType> enabledTypes);
    }
}
