/*
 * Group-unit data that adds a read-only integer ID, set once in the constructor alongside the
 * label passed to the base.
 */
namespace Assets.Scripts.CL.UI
{
    public abstract class UnitOfGroupDataWithStringID : UnitOfGroupData
    {
        public readonly int ID;
        
        protected UnitOfGroupDataWithStringID(string label, int id) : base(label)
        {
            ID = id;
        }
    }
}
