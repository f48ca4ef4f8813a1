/*
 * Tag kinds that studies can be filtered by, ending with None.
 */
namespace CL.UI.Filters
{
    public enum StudyTagsFilters { Subject, Class, Module, Topic, None };
}
