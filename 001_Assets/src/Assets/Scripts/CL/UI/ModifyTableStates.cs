/*
 * Kinds of table edit: add, insert or delete.
 */
namespace Assets.Scripts.CL.UI
{
    public enum ModifyTableStates
    {
        Add,
        Insert,
        Delete,
    }
}
