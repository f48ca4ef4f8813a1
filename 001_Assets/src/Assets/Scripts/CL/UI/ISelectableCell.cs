/*
 * Declares table edit modes and a cell contract for selection and row-column position.
 */
namespace Assets.Scripts.CL.UI
{
    public enum AddToTableStates
    {
        Add,
        Insert,
        Delete,
    }

    public interface ISelectableCell
    {
        void Select();

        void Deselect();

        int GetRowIndex();

        int GetColumnIndex();
    }
}
