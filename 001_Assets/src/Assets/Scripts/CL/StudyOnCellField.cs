/*
 * Holds the blocks of one study on the cell field and, when the study has endpage blocks, splits
 * them into pages. Page boundaries are the sorted Y positions of the endpage blocks. SetupBlock
 * moves each loaded block to a Y relative to its page, files it under that page, and deactivates
 * blocks that are not on page 0. Page switching hides one page's blocks, resets the cell rows and
 * hands the next page's blocks back to the field. Report and progress export read either the
 * visible list or every page, and report export adds the page offsets back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class StudyOnCellField
    {
        /// <summary>
        /// Zero-based index of the page currently shown.
        /// </summary>
        private int Page { get; set; }

        /// <summary>
        /// Blocks added through AddBlock; HidePage empties it.
        /// </summary>
        private List<Block> visibleBlocks;

        /// <summary>
        /// Sorted Y positions of endpage blocks from the study data. Stays null unless pagination
        /// is enabled.
        /// </summary>
        private List<int> pageEndingsY;
        /// <summary>
        /// Blocks keyed by zero-based page. Created only when at least one endpage exists.
        /// </summary>
        private Dictionary<int, List<Block>> blocksByPages;

        private Study study;

        public StudyOnCellField(Study study, bool enablePagination)
        {
            this.study = study;
            if(enablePagination)
            {
                DefinePageEndings();
                SetPage(0);
            }
            visibleBlocks = new List<Block>();
        }
        public StudyOnCellField()
        {
            study = null;
            visibleBlocks = new List<Block>();
        }

        public bool IsPagingActive()
        {
            return pageEndingsY != null && pageEndingsY.Count > 0;
        }
        /// <summary>
        /// A page after the last ending exists only when some block lies below it. Endings [10, 25]
        /// give 2 pages, or 3 if a block was filed below Y 25.
        /// </summary>
        private int GetPageCount() { return blocksByPages != null && blocksByPages.ContainsKey(pageEndingsY.Count) ? pageEndingsY.Count + 1 : pageEndingsY.Count; }

        private void SetPage(int page) { Page = page; }

        private void DefinePageEndings() {
            pageEndingsY = new List<int>();
            foreach(BlockData data in study.BlocksData)
            {
                if(data.Type == "endpage")
                {
                    pageEndingsY.Add(data.Location.PosY);
                }
            }
            pageEndingsY.Sort();
            if(IsPagingActive())
                blocksByPages = new Dictionary<int, List<Block>>();
        }
        /// <summary>
        /// Same rule as DefinePageEndings, but read from the blocks now on the field instead of the
        /// study data.
        /// </summary>
        private List<int> CalculateTempPageEndings()
        {
            List<int> pageEndingsY = new List<int>();
            foreach (Block visibleBlock in visibleBlocks)
            {
                if (visibleBlock.GetBlockType() == "endpage")
                {
                    pageEndingsY.Add(visibleBlock.Location.PosY);
                }
            }
            pageEndingsY.Sort();
            return pageEndingsY;
        }

        public bool SetupBlock(Block spawnedBlock, BlockData data)
        {
            bool shouldBeVisible = true;
            // Paged placement applies only when the mode resolves true for PlayAnd with paging
            // active; otherwise the stored location is used unchanged.
            if (CanvasCL.Mode.ResolveBool(ModeCheckBool.PlayAnd, IsPagingActive()))
            {
                // A copy of the struct, so SetPosY below leaves data.Location untouched.
                LocationOnCanvas location = data.Location;
                (bool isVisible, int posY, int page) = GetVisibilityAndPositionOnPage(location.PosY, 0);

                location.SetPosY(posY);
                spawnedBlock.SetLocationAndUpdateCanvasContent(location);
                AddBlockToPage(page, spawnedBlock);

                if (!isVisible)
                {
                    shouldBeVisible = false;
                    spawnedBlock.gameObject.SetActive(false); 
                }
            }
            else
                spawnedBlock.SetLocationAndUpdateCanvasContent(data.Location);
            
            return shouldBeVisible;
        }
        /// <summary>
        /// page is the page being shown; SetupBlock passes 0.
        /// </summary>
        private (bool, int, int) GetVisibilityAndPositionOnPage(int originalPosY, int page)
        {
            if (pageEndingsY.Count == 0)
                return (true, originalPosY, 0); // If none of the study pages have endpage widgets, we treat the study as a single page

            // Example: with endings [10, 25], posY 15 falls on page 1 and becomes 15 - 10 - 3 = 2,
            // while posY 8 stays 8 on page 0. Report export adds the same ending + 3 back.
            int blockPageIndex = FindPageWhereBlockIsVisible(originalPosY, pageEndingsY);
            bool visibility = page == blockPageIndex;

            // Adjusting position relative to the block page start:
            int adjustedPosY = blockPageIndex == 0 ? originalPosY : originalPosY - pageEndingsY[blockPageIndex - 1] - 3;

            return (visibility, adjustedPosY, blockPageIndex);
        }

        /// <summary>
        /// Returns a one-based page number. It searches the stored pages first, then pages computed
        /// from the endpage blocks now visible.
        /// </summary>
        public (bool, int) TryGetPageByBlockId(int blockId)
        {
            (bool, int) result = TryGetPageContainingBlockInBlockByPages(blockId);
            if (result.Item1)
                return result;

            result = TryGetPageContainingBlockInTempPageEndings(blockId);
            if (result.Item1)
                return result;

            return (false, -1);
        }

        private (bool, int) TryGetPageContainingBlockInBlockByPages(int blockId)
        {
            if (blocksByPages == null)
                return (false, -1);

            foreach (var pageEntry in blocksByPages)
            {
                if (pageEntry.Value.FindIndex(block => block.GetID() == blockId) >= 0)
                {
                    // +1 turns the zero-based key into a one-based page number.
                    return (true, pageEntry.Key + 1);
                }
            }

            return (false, -1);
        }

        private (bool, int) TryGetPageContainingBlockInTempPageEndings(int blockId)
        {
            if (TryGetBlockByID(blockId, out Block block))
            {
                List<int> tempPageEndings = CalculateTempPageEndings();
                int pageIndex = FindPageWhereBlockIsVisible(block.Location.PosY, tempPageEndings);
                return (true, pageIndex + 1);
            }

            return (false, -1);
        }

        /// <summary>
        /// Returns the index of the first ending at or after posY, so a block exactly on an
        /// ending's Y belongs to that page. A position past every ending gives Count, the page
        /// after the last one.
        /// </summary>
        private int FindPageWhereBlockIsVisible(int posY, List<int> pageEndings)
        {
            for (int i = 0; i < pageEndings.Count; i++)
            {
                if (posY <= pageEndings[i])
                    return i;
            }
            return pageEndings.Count;
        }
        public List<Block> VisibleBlocks => visibleBlocks;
        public int VisibleBlocksCount => visibleBlocks.Count;

        public void AddBlock(Block block, Vector2Int position, Vector2Int size)
        {
            visibleBlocks.Add(block);
            block.AfterWidgetAdded(position, size);
        }

        /// <summary>
        /// A paged field destroys every page's blocks, hidden ones included; otherwise only the
        /// visible list is destroyed.
        /// </summary>
        public void ClearCellField()
        {
            if (blocksByPages != null && blocksByPages.Count > 0)
            {
                foreach (var page in blocksByPages)
                {
                    DestroyBlocksInList(page.Value);
                    page.Value.Clear();
                }
            }
            else
            {
                DestroyBlocksInList(visibleBlocks);
            }

            blocksByPages?.Clear();
            ClearVisibleBlocksList();

            // Destroys from the front, removing each entry from the list before calling
            // OnRemovedFromStudyField.
            void DestroyBlocksInList(List<Block> blocks)
            {
                while (blocks.Count > 0)
                {
                    Block block = blocks[0];
                    block.ManualOnDestroy(false);
                    GameObject.Destroy(block.gameObject);
                    blocks.RemoveAt(0);
                    block.OnRemovedFromStudyField();
                }
            }
        }

        private void ClearVisibleBlocksList()
        {
            // Iterates a copy because RemoveVisibleBlockFromList changes visibleBlocks.
            var copyOfVisibleBlocks = visibleBlocks.ToList();
            foreach (var block in copyOfVisibleBlocks)
            {
                RemoveVisibleBlockFromList(block);
            }
        }


        public void RemoveVisibleBlockFromList(Block block)
        {
            // Removes every occurrence and notifies once per removed entry, so a block listed
            // twice is notified twice.
            List<Block> removedElements = visibleBlocks.FindAll(foundedBlock => foundedBlock == block);
            visibleBlocks.RemoveAll(foundedBlock => foundedBlock == block);

            removedElements.ForEach(removedBlock => removedBlock.OnRemovedFromStudyField());
        }
        public int PagesCount
        {
            get
            {
                // 0 when no endpage exists, even though the single page is still shown.
                if(!IsPagingActive())
                    return 0;

                return GetPageCount();
            }
        }
        private void AddBlockToPage(int page, Block block)
        {
            if (!blocksByPages.ContainsKey(page))
                blocksByPages[page] = new List<Block>();

            blocksByPages[page].Add(block);
        }

        private List<Block> GetBlocksByPage(int page)
        {
            return blocksByPages[page];
        }

        private List<Block> GetAllPagedBlocks()
        {
            List<Block> allBlocks = new List<Block>();

            foreach (var page in blocksByPages)
            {
                allBlocks.AddRange(page.Value);
            }

            return allBlocks;
        }
        public bool TrySetPage(int pageNumber)
        {
            // Returns false for the current page. The caller must pass an existing page key, since
            // GetBlocksByPage uses the dictionary indexer.
            if (pageNumber == Page)
                return false;

            HidePage(Page);
            SetPage(pageNumber);
            ShowPage(Page);

            return true;
        }
        public bool TryDecreasePage()
        {
           if(Page  > 0)
           {
                HidePage(Page);
                Page -= 1;
                ShowPage(Page);
               return true;
           }
            return false;
        }

        public bool TryIncreasePage()
        {
            // The upper bound comes from GetPageCount, so the extra page after the last ending is
            // reachable only when it holds blocks.
            if (Page < GetPageCount()-1)
            {
                HidePage(Page);
                Page += 1;
                ShowPage(Page);
                return true;
            }
            return false;
        }

        private void HidePage(int page)
        {
            foreach (Block block in GetBlocksByPage(page))
            {
                block.gameObject.SetActive(false);
            }
            ClearVisibleBlocksList();

            // Once all blocks are removed from visible list we reset cell field
            // so that we don't have to iterate through the whole field.
            CanvasCL.Instance.CurrentCellField.InitCellRows();
        }

        private void ShowPage(int page)
        {
            // Updates the canvas page number and scrollbar and drops the current block selection
            // before reactivating each block and handing it to the cell field.
            CanvasCL.Instance.CurrentPageNumber = page;
            CanvasCL.Instance.ResetScrollbar();
            BlockClickManager.Instance.TryUnsetBlock(true);
            foreach (Block block in GetBlocksByPage(page))
            {
                block.gameObject.SetActive(true);
                CanvasCL.Instance.CurrentCellField.OnLoadedWidgetAdded(block);
            }
        }

        public bool ShouldShowPrevPageButton()
        {
            return Page > 0;
        }

        public bool ShouldShowNextPageButton()
        {
            return Page < GetPageCount()-1;
        }

        public async Task<ReportGatheredData> GetDataForReport()
        {
            // A paged study exports every page, not only the one shown.
            if (IsPagingActive())
            {
                var blockDatas = await GetAllPagedBlockDataWithOriginalPositionsForReport();
                return GetDataForReportFromBlockDatas(blockDatas);
            }

            return await GetDataForReportFromVisibleBlocks();
        }
        private async Task<ReportGatheredData> GetDataForReportFromVisibleBlocks()
        {
            List<BlockData> blocks = new List<BlockData>();
            FilesForReport files = new FilesForReport();

            foreach (Block block in visibleBlocks)
            {
                if(IsNeedToHideBlockInReport(block))
                    continue;

                BlockReportData data = await block.GetBlockDataForReport();
                data.Block.SetShowInReportAttribute(block.ShowInReport);
                AggregateBlockDataToLists(data, blocks, files);
            }

            return new ReportGatheredData(blocks, files);
        }
        private ReportGatheredData GetDataForReportFromBlockDatas(List<BlockReportData> blockDatas)
        {
            List<BlockData> blocks = new List<BlockData>();
            FilesForReport files = new FilesForReport();

            foreach (BlockReportData data in blockDatas)
            {
                AggregateBlockDataToLists(data, blocks, files);
            }

            return new ReportGatheredData(blocks, files);
        }

        private void AggregateBlockDataToLists(BlockReportData data, List<BlockData> blocks, FilesForReport files)
        {
            blocks.Add(data.Block);
            if (data.PictureID.present)
                files.AddPicture(data.PictureID.id, data.FilePaths);
            if (data.AudioID.present)
                files.AddAudio(data.AudioID.id, data.FilePaths);
            if (data.Measurements.Count > 0)
                files.AddMeasurements(data.Measurements, data.FilePaths);
        }

        private async Task<List<BlockReportData>> GetAllPagedBlockDataWithOriginalPositionsForReport()
        {
            List<BlockReportData> blockDatas = new List<BlockReportData>();

            // Page 0 needs no offset.
            if (blocksByPages.TryGetValue(0, out var firstPageBlocks))
            {
                foreach (Block block in firstPageBlocks)
                {
                    await GetBlockDataAndAddToList(block, 0, blockDatas);
                }
            }

            for (int i = 1; i < blocksByPages.Count; i++)
            {
                List<Block> blocks = blocksByPages[i];
                // Reverses SetupBlock: with endings [10, 25], a page 1 block at Y 2 goes back to 2
                // + 10 + 3 = 15. Pages are read by consecutive keys, so every key from 1 to
                // Count-1 must exist.
                int heightToAdd = pageEndingsY[i - 1] + 3; 

                foreach (Block block in blocks)
                {
                    await GetBlockDataAndAddToList(block, heightToAdd, blockDatas);
                }
            }

            return blockDatas;
        }
        private async Task GetBlockDataAndAddToList(Block block, int heightToAdd, List<BlockReportData> blockDatas)
        {
            if(IsNeedToHideBlockInReport(block))
                return;

            var data = await GetBlockDataFromBlock(block);

            // Page 0 passes 0 and its data is left unchanged.
            if (heightToAdd > 0)
            {
                LocationOnCanvas location = data.Block.Location;
                location.PosY += heightToAdd;
                data.Block.SetLocation(location);
            }

            blockDatas.Add(data);
        }

        private bool IsNeedToHideBlockInReport(Block block)
        {
            return block.ShowInReport == ShowInReport.Hide;
        }

        private async Task<BlockReportData> GetBlockDataFromBlock(Block block)
        {
            var data = await block.GetBlockDataForReport();
            data.Block.SetShowInReportAttribute(block.ShowInReport);
            return data;
        }

        public async Task<StudyProgress> GetBlocksProgress()
        {
            List<StudyBlockProgress> blocksProgress;

            if (IsPagingActive())
            {
                blocksProgress = await GetAllPagedBlockProgresses();
            }
            else
            {
                blocksProgress = await GetVisibleBlockProgresses();
            }

            // Stamped with the study ID and local time. Paged positions stay page-relative here.
            return new StudyProgress(study.ID, DateTime.Now, blocksProgress);
        }

        private async Task<List<StudyBlockProgress>> GetVisibleBlockProgresses()
        {
            List<StudyBlockProgress> blocks = new List<StudyBlockProgress>();
            foreach (Block block in visibleBlocks)
            {
                if (block.IsSavingToProgress())
                {
                    List<string> data = await block.GetMyProgressDataAsync();
                    blocks.Add(new StudyBlockProgress(block.GetID(), block.Location.PosX, block.Location.PosY, data));
                }
            }

            return blocks;
        }

        private async Task<List<StudyBlockProgress>> GetAllPagedBlockProgresses()
        {
            List<StudyBlockProgress> progresses = new List<StudyBlockProgress>();

            // Same consecutive-key requirement as the report export.
            for (int i = 0; i < blocksByPages.Count; i++)
            {
                List<Block> blocks = blocksByPages[i];

                await BlocksToProgresses(blocks, progresses);
            }

            return progresses;
        }

        private async Task BlocksToProgresses(List<Block> blocks, List<StudyBlockProgress> blocksProgress)
        {
            foreach (Block block in blocks)
            {
                if (block.IsSavingToProgress())
                {
                    List<string> data = await block.GetMyProgressDataAsync();
                    int blockId = block.GetID();
                    // A valid ID is required here because paged progress is matched back by ID in
                    // LoadProgress.
                    if (blockId == -1)
                    {
                        throw new NoBlockIDException("Detected block with id -1 while saving progress. Aborting.");
                    }
                    blocksProgress.Add(new StudyBlockProgress(blockId, block.Location.PosX, block.Location.PosY, data));
                }
            }
        }

        public async Task LoadProgress(StudyProgress progress)
        {
            List<Block> blocksToApplyProgress; 
            bool compareByID;
            // Unpaged blocks match saved entries by position. Paged blocks match by ID because
            // page-relative positions repeat across pages.
            if (!IsPagingActive()) 
            {
                blocksToApplyProgress = visibleBlocks;
                compareByID = false;
            }
            else 
            {
                blocksToApplyProgress = GetAllPagedBlocks();
                compareByID = true;
            }

            foreach (StudyBlockProgress blockProgress in progress.Blocks)
            {
                // Every matching block gets the data, so blocks sharing a position or ID all
                // receive the same entry.
                foreach (Block block in blocksToApplyProgress)
                {
                    if (CompareBlockWithData(block, blockProgress, compareByID))
                    {
                        await block.SetMyData(blockProgress.Data, progress.StudyID);
                    }
                }
            }
        }

        private static bool CompareBlockWithData(Block block, StudyBlockProgress blockProgress, bool byID)
        {
            if (byID)
            {
                return block.GetID() == blockProgress.ID;
            }
            else
            {
                return block.Location.PosX == blockProgress.X && block.Location.PosY == blockProgress.Y;
            }
        }

        public long GetID()
        {
            return study.ID;
        }

        public List<StudyTagData> GetTags()
        {
            return study.GetTags();
        }

        public Study GetStudy()
        {
            return study;
        }

        public bool HasStudy()
        {
            return study != null;
        }

        public void UpdateStudy(Study updatedStudy)
        {
            study = updatedStudy;
        }

        /// <summary>
        /// Paged mode searches all pages, hidden ones included, and the first match wins. Returns
        /// false with null when the collection is missing or no block matches.
        /// </summary>
        public bool TryGetBlockByID(int id, out Block foundBlock)
        {
            if (!IsPagingActive())
            {
                if (visibleBlocks == null)
                {
                    Debug.LogError("visibleBlocks is null. Can't get block by ID.");
                    foundBlock = null;
                    return false;
                }
                foreach (Block block in visibleBlocks)
                {
                    if (block.GetID() == id)
                    {
                        foundBlock = block;
                        return true;
                    }
                }
            }
            else
            {
                if (blocksByPages == null)
                {
                    Debug.LogError("blocksByPages is null. Can't get block by ID.");
                    foundBlock = null;
                    return false;
                }
                foreach (var blockPair in blocksByPages)
                {
                    foreach (Block block in blockPair.Value)
                    {
                        if (block.GetID() == id)
                        {
                            foundBlock = block;
                            return true;
                        }
                    }
                }
            }

            foundBlock = null;
            return false;
        }
    }
}
