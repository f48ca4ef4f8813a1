/*
 * Init makes this object the ContentVersionController singleton and then loads its data.
 */
using Assets.Scripts.Home_edition.StatisticsServer;

namespace Tests
{
    public class ContentVersionControllerForTests : ContentVersionController
    {
        public void Init()
        {
            Instance = this;
            Load();
        }
    }
}
