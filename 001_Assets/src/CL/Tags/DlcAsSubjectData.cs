/*
 * Holds the id of a DLC shown as a subject entry.
 */
namespace CL.Tags
{
	public class DlcAsSubjectData
	{
		public string Id { get; private set; }

		public DlcAsSubjectData(string id) 
		{ 
			this.Id = id; 
		}
	}
}
