/*
 * Lists laboratory filter categories, and None comes last, so its value is four.
 */
namespace CL.UI.Filters
{
    public enum LaboratoryFilters
    {
        Subject,
        Class,
        Module,
        Topic,
        None
    }
}
