/*
 * Block side of media selection: it receives a chosen image's ID with its sprite, or the ID of a
 * chosen video or audio file.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public interface IMediaReceiverBlock
    {
        void OnImageChosenFromLibrary(string fileID, Sprite sprite);
        void OnVideoChosenFromLibrary(string fileID);
        void OnAudioChosenFromLibrary(string fileID);
    }
}
