/*
 * Tab group data that adds a fixed ID and an opened flag; the flag starts false and changes only
 * through SetOpenedState and SetClosedState.
 */
namespace Assets.Scripts.CL.UI
{
    public class TabGroupData : TabData
    {
        public readonly string Id;
        public bool IsOpened { get; private set; }

        public TabGroupData(string id, string groupLabel) : base(groupLabel)
        {
            Id = id;
        }
        
        public void SetOpenedState()
        {
            IsOpened = true;
        }
        
        public void SetClosedState()
        {
            IsOpened = false;
        }
    }
}
