/*
 * Holds the zero-based page number shown by one entry of the pages-only content list.
 */
namespace CL.UI.CanvasContent
{
    public class PageOnContentData
    {
        public int PageNumber { get; private set; }

        public PageOnContentData(int pageNumber)
        {
            PageNumber = pageNumber;
        }
    }
}
