/*
 * Defines the measurement-control block, which reports the type string "measurementControl" and a
 * minimum size of 7 by 5.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
        public class MeasurementControlBlock : Block
        {
            public override string GetBlockType()
            {
                return "measurementControl";
            }

            protected override int MinSizeX => 7;
            protected override int MinSizeY => 5;
        }
}
