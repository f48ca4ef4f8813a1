/*
 * Pairs a label and a long ID, which are passed to the base, with the block data of a study block.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class StudyBlockData : UnitOfGroupDataLongID
    {
        public readonly BlockData blockData;
        public StudyBlockData(string label, long id, BlockData blockData) : base(label, id)
        {
            this.blockData = blockData;
        }
    }
}
