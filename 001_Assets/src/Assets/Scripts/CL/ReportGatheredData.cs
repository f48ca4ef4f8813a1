/*
 * Holders for what a report gathers. ReportGatheredData pairs the blocks with their files.
 * FilesForReport accumulates picture and audio IDs, measurement names and file paths in sets, so
 * repeats collapse. BlockReportData carries the same information for a single block.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CL
{
    public class ReportGatheredData
    {
        public List<BlockData> Blocks;
        public FilesForReport Files;

        public ReportGatheredData(List<BlockData> blocks, FilesForReport files)
        {
            Blocks = blocks;
            Files = files;
        }
    }

    public class FilesForReport
    {
        public HashSet<string> PictureIDs;
        public HashSet<string> AudioIDs;
        public HashSet<string> Measurements;
        public HashSet<string> FilePaths;

        public FilesForReport()
        {
            PictureIDs = new HashSet<string>();
            AudioIDs = new HashSet<string>();
            Measurements = new HashSet<string>();
            FilePaths = new HashSet<string>();
        }

        /// <summary>
        /// The given sets are stored as references, so later changes through either holder are seen
        /// by both.
        /// </summary>
        public FilesForReport(HashSet<string> pictureIDs, HashSet<string> audioIDs, HashSet<string> measurements, HashSet<string> filePaths)
        {
            PictureIDs = pictureIDs;
            AudioIDs = audioIDs;
            Measurements = measurements;
            FilePaths = filePaths;
        }

        /// <summary>
        /// Adding an ID or a path already present leaves the sets unchanged, since HashSet ignores
        /// duplicates.
        /// </summary>
        public void AddPicture(string id, HashSet<string> paths)
        {
            PictureIDs.Add(id);
            FilePaths.UnionWith(paths);
        }

        public void AddAudio(string id, HashSet<string> paths)
        {
            AudioIDs.Add(id);
            FilePaths.UnionWith(paths);
        }

        public void AddMeasurements(HashSet<string> measurements, HashSet<string> paths)
        {
            Measurements.UnionWith(measurements);
            FilePaths.UnionWith(paths);
        }
    }

    public class BlockReportData
    {
        public BlockData Block;
        public (bool present, string id) PictureID;
        public (bool present, string id) AudioID;
        public HashSet<string> Measurements;
        public HashSet<string> FilePaths;

        /// <summary>
        /// isImage picks which slot gets mediaID; the other is set to (false, ""). The single
        /// filePath seeds FilePaths.
        /// </summary>
        public BlockReportData(BlockData block, bool isImage, string mediaID, string filePath)
        {
            Block = block;
            PictureID = isImage ? (true, mediaID) : (false, "");
            AudioID = !isImage ? (true, mediaID) : (false, "");
            FilePaths = new HashSet<string> { filePath };
            Measurements = new HashSet<string>();
        }

        /// <summary>
        /// Stores the given sets as references and marks both media slots absent.
        /// </summary>
        public BlockReportData(BlockData block, HashSet<string> measurements, HashSet<string> paths)
        {
            Block = block;
            Measurements = measurements;
            FilePaths = paths;
            PictureID = (false, "");
            AudioID = (false, "");
        }

        public BlockReportData(BlockData block)
        {
            Block = block;
            PictureID = (false, "");
            AudioID = (false, "");
            Measurements = new HashSet<string>();
            FilePaths = new HashSet<string>();
        }
    }
}
