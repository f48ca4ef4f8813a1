/*
 * Singleton study repository that keeps its JSON file under Unity's persistent data path and loads
 * it in Awake. A second instance replaces the singleton only while PreloaderContent.outOfAccount
 * is set. Otherwise its game object is destroyed before Load runs.
 */
using UnityEngine;

namespace Assets.Scripts.CL.Maquettes
{
	public class MaquettesStudyRepository : StudyRepository<StudyContainer>
	{
		private const string MAQUETTES_PATH_WIN = "\\maquettes.json";
		public override string Id => "Maquettes";
		public override string Path => Application.persistentDataPath + MAQUETTES_PATH_WIN;
		
		public static MaquettesStudyRepository Instance { get; private set; }

		void Awake()
		{
			if(Instance == null)
				Instance = this;
			else
			if (PreloaderContent.outOfAccount)
				Instance = this;
			else
			{
				Destroy(gameObject);
				return;
			}
			Load();
		}
	}
}
