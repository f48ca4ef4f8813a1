/*
 * Serializable set of three logo positions: upper, central and lower.
 */
using System;
using UnityEngine;

namespace CardsApp.Loading
{
    [Serializable]
    public struct LogoPositionsContainer
    {
        public Vector3 Upper;
        public Vector3 Central;
        public Vector3 Lower;
    }
}
