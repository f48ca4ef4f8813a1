/*
 * Support is reported through an Action<bool> callback rather than returned; ExtractWords takes no
 * arguments.
 */
using System;
using UnityEngine;

namespace Recognation
{
    public interface IRecognation
    {
        public void CheckSupported(Action<bool> onGetSupportedResult);

        public void ExtractWords();
    }
}
