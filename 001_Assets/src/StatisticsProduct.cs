/*
 * Product names for statistics, each tagged with a Description attribute that holds its text form.
 * Every text equals its member name except school_demo, whose text is school-demo, because a
 * hyphen cannot appear in a C# identifier.
 */
using System.ComponentModel;

public enum StatisticsProduct
{
    [Description("school")] school,
    [Description("cards_app")] cards_app,
    [Description("cards_app_school")] cards_app_school,
    [Description("logopedia")] logopedia,
    [Description("school_japan")] school_japan,
    [Description("robot_key")] robot_key,
    [Description("vna_labs")] vna_labs,
    [Description("expedition_magnet")] expedition_magnet,
    [Description("school-demo")] school_demo,
    [Description("naurasha_home")] naurasha_home,
    [Description("cl_school")] cl_school,
    [Description("school_kazakh")] school_kazakh
}
