/*
 * Video state, split by whether an internet connection is present.
 */
namespace CardsApp.EducationalVideos
{
    public enum VideoStates
    {
        HasInternetConnection,
        NoInternetConnection
    }
}
