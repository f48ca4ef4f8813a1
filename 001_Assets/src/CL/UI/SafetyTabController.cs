/*
 * Singleton tab controller whose card tags are the tag list of one group, fetched by id from
 * TagRepository.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.UI;

namespace CL.UI
{
	public class SafetyTabController : TabWithCustomUnitsController
	{
		private const string TAG_GROUP_TEMPLATE = "safetyTemplateGroup_NCL";
		
		public static SafetyTabController Instance
		{
			get; private set;
		}

		protected override void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}
			else if (PreloaderContent.outOfAccount)
			{
				Instance = this;
			}
			else
			{
				Destroy(gameObject);
				// Returning skips base.Awake, so a duplicate that is being destroyed does no base
				// setup.
				return;
			}

			base.Awake();
		}
		
		protected override List<string> GetCardsTags()
		{
			return TagRepository.Instance.TagById(TAG_GROUP_TEMPLATE).tags;
		}
	}
}
