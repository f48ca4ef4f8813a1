/*
 * Makes this object the ValidationBrokenFiles instance and loads downloadable_files.json from
 * persistent data.
 */
using UnityEngine;

namespace TestsObjects
{
    public class ValidationBrokenFilesForTest : ValidationBrokenFiles
    {
        public void Init()
        {
            Instance = this;
            jsonPath = Application.persistentDataPath + "/downloadable_files.json";
            Load();
        }
    }
}
