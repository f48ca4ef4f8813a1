/*
 * Two exception types that add nothing to Exception beyond a message constructor; the type alone
 * tells which failure was hit.
 */
using System;

namespace Assets.Scripts.CL
{
    public class BlockLoadException : Exception
    {
        public BlockLoadException(string message) : base(message)
        {
        }
    }

    public class NoBlockIDException : Exception
    {
        public NoBlockIDException(string message) : base(message)
        {
        }
    }
}
