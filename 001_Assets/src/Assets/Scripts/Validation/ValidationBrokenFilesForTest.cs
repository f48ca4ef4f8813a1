/*
 * Init registers this singleton and sets jsonPath under the persistent data path. It then calls
 * Load, which needs that path.
 */
namespace Assets.Scripts.Validation
{
    public class ValidationBrokenFilesForTest : ValidationBrokenFiles
    {
        public void Init()
        {
            Instance = this;
            jsonPath = UnityEngine.Application.persistentDataPath + JSON_NAME;
            Load();
        }
    }
}
