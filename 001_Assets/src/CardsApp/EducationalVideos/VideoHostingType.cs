/*
 * Source of an educational video: YouTube or HardCode.
 */
namespace CardsApp.EducationalVideos
{
    public enum VideoHostingType
    {
        YouTube,
        HardCode
    }
}
