/*
 * Keeps a reverse index from media file IDs to the IDs of the studies that use them, with image
 * and video files in one map and audio files in another. Initialize fills it from a study list,
 * and OnStudyAdded, OnStudyRemoved and OnStudyUpdated keep it in step as studies change.
 * IsImageOrVideoUsed and IsAudioUsed answer lookups. Both removal paths drop a key once its study
 * set is empty, so any key present has at least one study. IsUsedOnCurrentCanvas does not use the
 * index; it checks the blocks on the current canvas instead.
 */
using System.Collections.Generic;
using System.IO;

namespace Assets.Scripts.CL
{
    public class RepositoryMedia
    {
        /// <summary>
        /// Each key is a block's first data string (the file ID), and each value is the set of
        /// study IDs whose blocks reference that file.
        /// </summary>
        private readonly Dictionary<string, HashSet<long>> imagesAndVideo = new Dictionary<string, HashSet<long>>();
        private readonly Dictionary<string, HashSet<long>> audio = new Dictionary<string, HashSet<long>>();

        /// <summary>
        /// The maps are not cleared first; calling this again with the same studies adds nothing
        /// new, because the sets ignore duplicate IDs.
        /// </summary>
        public void Initialize(List<Study> studies)
        {
            foreach (Study study in studies)
            {
                GatherMediaListFromStudy(study);
            }
        }

        private void GatherMediaListFromStudy(Study study)
        {
            // Only the first data entry of image, video and audio blocks is indexed; blocks of any
            // other type are ignored.
            foreach (BlockData block in study.BlocksData)
            {
                if (block.Type == "image" || block.Type == "video")
                {
                    AddImageOrVideo(block.Data[0], study.ID);
                }
                else if (block.Type == "audio")
                {
                    AddAudio(block.Data[0], study.ID);
                }
            }
        }

        /// <summary>
        /// Makes the same split as GatherMediaListFromStudy, but into plain lists, so
        /// OnStudyUpdated can compare a study's current files with the index without changing the
        /// index.
        /// </summary>
        private static (List<string> imagesAndVideoList, List<string> audioList) GetMediaListFromStudy(List<BlockData> blocks)
        {
            var imagesAndVideoList = new List<string>();
            var audioList = new List<string>();
            foreach (var blockData in blocks)
            {
                if (blockData.Type == "image" || blockData.Type == "video")
                {
                    imagesAndVideoList.Add(blockData.Data[0]);
                }
                else if (blockData.Type == "audio")
                {
                    audioList.Add(blockData.Data[0]);
                }
            }

            return (imagesAndVideoList, audioList);
        } 

        public static bool IsUsedOnCurrentCanvas(string fileID)
        {
            // File IDs are bare file names, so each media block's path is cut down to its file
            // name before the comparison.
            var addedBlocks = CanvasCL.Instance.CurrentCellField.GetAddedBlocks();
            foreach (var block in addedBlocks)
            {
                var type = block.GetBlockType();
                if (type == "image" || type == "video" || type == "audio" )
                {
                    if (Path.GetFileName((block as MediaBlock).GetFilePath()) == fileID)
                        return true;
                }
            }

            return false;
        }

        public void OnStudyAdded(Study study)
        {
            GatherMediaListFromStudy(study);
        }

        public void OnStudyRemoved(long studyID)
        {
            // Emptied keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            HashSet<string> removedIdsForImages = new HashSet<string>();
            foreach (var pair in imagesAndVideo)
            {
                if (pair.Value.Contains(studyID))
                {
                    pair.Value.Remove(studyID);
                    if (pair.Value.Count == 0)
                        removedIdsForImages.Add(pair.Key);
                }
            }
            
            foreach (var fileID in removedIdsForImages)
            {
                imagesAndVideo.Remove(fileID);
            }
            
            HashSet<string> removedIdsForAudio = new HashSet<string>();
            foreach (var pair in audio)
            {
                if (pair.Value.Contains(studyID))
                {
                    pair.Value.Remove(studyID);
                    if (pair.Value.Count == 0)
                        removedIdsForAudio.Add(pair.Key);
                }
            }      
            
            foreach (var fileID in removedIdsForAudio)
            {
                audio.Remove(fileID);
            }
        }

        /// <summary>
        /// Example: study 5 was indexed under a.png and b.png and now uses b.png and c.png. a.png
        /// loses 5 and is dropped if no other study remains, b.png keeps 5, and c.png gains 5.
        /// </summary>
        public void OnStudyUpdated(Study study)
        {
            long studyID = study.ID;
            var mediaList = GetMediaListFromStudy(study.BlocksData);
            List<string> removedFromMediaList = new List<string>();
            foreach (var pair in imagesAndVideo)
            {
                if (pair.Value.Contains(studyID))
                {
                    if (!mediaList.imagesAndVideoList.Contains(pair.Key))
                    {
                        pair.Value.Remove(studyID);
                        if (pair.Value.Count == 0)
                        {
                            removedFromMediaList.Add(pair.Key);
                        }
                    }
                }
            }
            foreach (string fileID in removedFromMediaList)
            {
                imagesAndVideo.Remove(fileID);
            }
            
            List<string> removedFromAudioList = new List<string>();
            foreach (var pair in audio)
            {
                if (pair.Value.Contains(studyID))
                {
                    if (!mediaList.audioList.Contains(pair.Key))
                    {
                        pair.Value.Remove(studyID);
                        if (pair.Value.Count == 0)
                        {
                            removedFromAudioList.Add(pair.Key);
                        }
                    }
                }
            }
            
            foreach (string fileID in removedFromAudioList)
            {
                audio.Remove(fileID);
            }

            // Re-adding files the study already had does nothing, since the sets ignore
            // duplicates.
            foreach (string fileID in mediaList.imagesAndVideoList)
            {
                AddImageOrVideo(fileID, studyID);
            }
            foreach (string fileID in mediaList.audioList)
            {
                AddAudio(fileID, studyID);
            }
            
        }

        private void AddImageOrVideo(string fileID, long studyID)
        {
            if (imagesAndVideo.ContainsKey(fileID))
                imagesAndVideo[fileID].Add(studyID);
            else
                imagesAndVideo[fileID] = new HashSet<long>() { studyID };
        }
        
        private void AddAudio(string fileID, long studyID)
        {
            if (audio.ContainsKey(fileID))
                audio[fileID].Add(studyID);
            else
                audio[fileID] = new HashSet<long>() { studyID };
        }

        /// <summary>
        /// When the result is false, studies is null; when it is true, studies is the live set from
        /// the index, not a copy.
        /// </summary>
        public bool IsImageOrVideoUsed(string fileID, out HashSet<long> studies)
        {
            return imagesAndVideo.TryGetValue(fileID, out studies);
        }

        public bool IsAudioUsed(string fileID, out HashSet<long> studies)
        {
            return audio.TryGetValue(fileID, out studies);
        }
    }
}
