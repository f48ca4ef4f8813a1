/*
 * Contract for the file library UI. It opens either for a media-receiving block or for documents
 * with a string callback. It plays audio and video through the exposed VideoPlayer and zooms
 * images in and out. It receives the user's pick through the image, video, audio and document
 * chosen methods.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public interface IFileLibrary
    {
        UnityEngine.Video.VideoPlayer MediaPlayer { get; }
        void ShowFileLibraryByBlock(IMediaReceiverBlock mediaReceiver); 
        void ShowFileLibraryForDocuments(Action<string> callback); 
        void OpenDeleteFileWindow(string fileID, FileListEntryType type);
        void PlayAudio(string fileID);
        void PlayVideo(string fileID);
        void ZoomImageIn(Sprite sprite, bool useDominantColor);
        void OnImageZoomOut();
        void OnImageChosen(string fileID, Sprite sprite);
        void OnVideoChosen(string fileID);
        void OnAudioChosen(string fileID);
        void OnDocumentChosen(string fileID);
    }
}
