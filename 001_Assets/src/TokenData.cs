/*
 * Holds a single token string for serialization.
 */
using System;

    [Serializable]
    public class TokenData
    {
        public string token;
    }
