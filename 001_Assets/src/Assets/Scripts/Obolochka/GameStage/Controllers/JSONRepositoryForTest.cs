/*
 * Calling Init installs this object as the JSONRepository singleton.
 */
namespace Assets.Scripts.Obolochka.GameStage.Controllers
{
    public class JSONRepositoryForTest : JSONRepository
    {
        public void Init()
        {
            Instance = this;
        }
    }
}
