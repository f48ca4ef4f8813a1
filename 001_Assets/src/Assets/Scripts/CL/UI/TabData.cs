/*
 * Base for tab data that holds a read-only label, set once by the constructor.
 */
namespace Assets.Scripts.CL.UI
{
    public abstract class TabData : IContainLabel
    {
        public string Label => label;
        
        private string label;
        
        protected TabData(string label)
        {
            this.label = label;
        }
    }
}
