/*
 * Holds one block's content, type, canvas location and a set of option strings, and stores every
 * extra property as a string in that set. Flags are bare markers ("security", "sensored", show or
 * hide in report). The name, ID and attachments are prefixed entries that the Try/Get methods
 * parse back by prefix. Json.NET writes the four JsonProperty fields and rebuilds the object
 * through the JsonConstructor, so these encoded properties survive a save and load inside options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Assets.Scripts.CL
{
	[System.Serializable]
	public class BlockData
	{
		public const string TYPE_TEXT = "text";

		public const string TYPE_FILE = "file";

		public const string TYPE_TABLE = "table";

		public const string TYPE_GRAPH = "graph";

		public const string TYPE_TOGGLE = "toggle";

		public const string TYPE_REFERENCE = "reference";

		public const string TYPE_SENSORCARD = "sensorCard";



		public const string TYPE_CUSTOM_TABLE = "custom_table";

		public const string TYPE_WEBCAM = "webcam";

		public const string TYPE_ENDPAGE = "endpage";

		public const string TYPE_MEASUREMENT_CONTROL = "measurementControl";

		public const string TYPE_MEDIA = "media";


		public const string TYPE_VIDEO = "video";

		public const string TYPE_AUDIO = "audio";

		public const string TYPE_IMAGE = "image";



		private const string SECURITY_BLOCK = "security";

		private const string SHOW_IN_REPORT = "show_in_report";

		private const string HIDE_IN_REPORT = "hide_in_report";


		[JsonProperty]
		private List<string> data;

		[JsonProperty]
		private string type;

		[JsonProperty]
		private LocationOnCanvas location;

		/// <summary>
		/// Every flag and encoded value lives here, and no method in this class removes an entry
		/// once it has been added.
		/// </summary>
		[JsonProperty]
		private HashSet<string> options;


		private const string NAME_OF_BLOCK_KEY = "Name";


		private const string ID_PREFIX = "ID";

		private const char DELIMITER = ':';


		private const string ATTACHMENT_KEY = "ATTACHMENT";

		/// <summary>
		/// Used by Json.NET; options is stored as given, and the flag setters and getters read or
		/// add to it, so it must not be null.
		/// </summary>
		[JsonConstructor]
		public BlockData(List<string> data, string type, LocationOnCanvas location, HashSet<string> options)
		{
			this.data = data;
			this.type = type;
			this.location = location;
			this.options = options;
		}

		/// <summary>
		/// Starts from an empty options set, encodes each attachment and then the ID; a null
		/// attachments dictionary throws in the foreach of AddAttachments.
		/// </summary>
		public BlockData(List<string> data, string type, LocationOnCanvas location, int id, Dictionary<int, string> attachments)
		{
			this.data = data;
			this.type = type;
			this.location = location;
			this.options = new HashSet<string>();

			AddAttachments(attachments);
			SetID(id);
		}

		public void SetLocation(LocationOnCanvas locationOnCanvas)
        {
			location = locationOnCanvas;
        }

		[JsonIgnore]
		public string Type => type;

		[JsonIgnore]
		public List<string> Data => data;

		[JsonIgnore]
		public LocationOnCanvas Location => location;


		/// <summary>
		/// Looks for "pupil_editing" in data, not in options.
		/// </summary>
		[JsonIgnore]
		public bool IsForPupilEditing => data.Contains("pupil_editing");

		public void SetSecurityFlag()
		{
			options.Add(SECURITY_BLOCK);
		}


		public void SetShowInReportAttribute(ShowInReport showInReport)
        {
            switch (showInReport)
            {
				case ShowInReport.Hide:
					options.Add(HIDE_IN_REPORT);
					break;
				case ShowInReport.Show:
					options.Add(SHOW_IN_REPORT);
					break;
			}
        }

		/// <summary>
		/// Returns Hide when no show flag is present; if both flags were added, Show wins because
		/// it is checked first.
		/// </summary>
		public ShowInReport GetShowInReportStatus()
        {
            if (options.Contains(SHOW_IN_REPORT))
            {
				return ShowInReport.Show;
			}
            else
            {
				return ShowInReport.Hide;
			}
		}

		public bool IsNeedToHideInReport()
		{
			return GetShowInReportStatus() == ShowInReport.Hide;
		}

		[JsonIgnore]
		public bool IsSecurity => options.Contains(SECURITY_BLOCK);

		public void SetForSensorFlag()
		{
			options.Add("sensored");
		}

		[JsonIgnore]
		public bool IsForSensor => options.Contains("sensored");


		public void SetName(string nameOfBlock)
        {
			options.Add(NAME_OF_BLOCK_KEY + nameOfBlock);
        }

		/// <summary>
		/// Name entries are "Name" followed directly by the text with no delimiter, so
		/// SetName("Chart") stores "NameChart" and this returns (true, "Chart"); with no such entry
		/// it returns (false, "").
		/// </summary>
		public (bool, string) TryGetName()
		{
			
			if (options.Any(option => option.StartsWith(NAME_OF_BLOCK_KEY)))
			{
				string nameOfBlock = options.Last(option => option.StartsWith(NAME_OF_BLOCK_KEY)).Substring(NAME_OF_BLOCK_KEY.Length);
				return (true, nameOfBlock);
			}
			else
			{
				return (false, "");
			}
		}




		/// <summary>
		/// Encodes the ID as "ID:&lt;id&gt;", so 7 becomes "ID:7", which TryGetID reads back by
		/// splitting on ':'.
		/// </summary>
		private void SetID(int id)
        {
			options.Add(String.Format("{0}{1}{2}", ID_PREFIX, DELIMITER, id.ToString()));
        }


		/// <summary>
		/// Each pair becomes "ATTACHMENT:&lt;key&gt;:&lt;value&gt;", so {3: "a.png"} gives
		/// "ATTACHMENT:3:a.png"; because options is a set, adding the same pair twice keeps one
		/// entry.
		/// </summary>
		public void AddAttachments(Dictionary<int, string> attachments)
        {
			foreach (KeyValuePair<int, string> attachment in attachments)
			{
				options.Add(String.Format("{0}{1}{2}{3}{4}", ATTACHMENT_KEY, DELIMITER, attachment.Key, DELIMITER, attachment.Value));
			}
		}

		/// <summary>
		/// Rebuilds the attachment map from the encoded entries; a key found in more than one entry
		/// keeps the value seen last during iteration.
		/// </summary>
		public Dictionary<int, string> GetAttachments()
        {
			Dictionary<int, string> attachments = new Dictionary<int, string>();


			foreach (string option in options)
			{
                if (option.StartsWith(ATTACHMENT_KEY))
                {
					// Splitting on ':' into at most three parts keeps any ':' inside the attachment
					// value. For example, "ATTACHMENT:3:a:b" yields key 3 with value "a:b".
					string[] separatedOption = option.Split(new[] { DELIMITER }, 3);
					attachments[Int32.Parse(separatedOption[1])] = separatedOption[2];
				}
			}


			return attachments;
		}


		/// <summary>
		/// Always hands back the dictionary, empty when there are no attachments, and returns true
		/// only if it holds at least one.
		/// </summary>
		public bool TryGetAttachments(out Dictionary<int, string> attachments)
		{

			Dictionary<int, string> attachmentsFound = GetAttachments();


			bool ifFound = attachmentsFound.Count > 0;


			attachments = attachmentsFound;


			return ifFound;
		}

		/// <summary>
		/// Parses the text after the first ':' in the first entry starting with "ID"; returns
		/// (false, -1) when no such entry exists.
		/// </summary>
		public (bool, int) TryGetID()
        {

			if (options.Any(option => option.StartsWith(ID_PREFIX)))
			{
				int id = Int32.Parse(options.First(option => option.StartsWith(ID_PREFIX)).Split(DELIMITER)[1]);
				return (true, id);
			}
			else
			{
				return (false, -1);
			}
		}
    }
}
