/*
 * Declares abstract base types for a tab-style clickable list whose entries carry a label, plus
 * one concrete data type that adds a long ID.
 */
namespace Assets.Scripts.CL.UI
{
	public abstract class UnitOfGroupData : TabData
	{
		protected UnitOfGroupData(string label) : base(label)
		{
		}
	}

	public class UnitOfGroupDataLongID : UnitOfGroupData
	{
		public readonly long ID;

		public UnitOfGroupDataLongID(string label, long id) : base(label)
		{
			ID = id;
		}
	}

	public abstract class UnitOfGroupGUI<T> : TabElementGUI<T> where T : UnitOfGroupData
	{
	}

	public abstract class UnitsOfGroupClickableListView<D, M> : TabClickableListView<D, M> where D : UnitOfGroupData
		where M : UnitOfGroupGUI<D>
	{
	}
}
