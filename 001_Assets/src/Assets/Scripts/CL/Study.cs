/*
 * Models a study: ID, label, description, logo, the list of block data, sets of themes, tags,
 * products and options, and a review record. A study is built empty with ID -1, copied from
 * another study, or read from a JSON object. Newtonsoft serializes the protected fields and skips
 * the read-only properties. Tags are stored as type:id strings and options as key:value strings,
 * and the typed setters and getters translate to and from those strings. CheckStudyMedia and
 * GetMaxBlockID scan the block list for file availability and for the highest block ID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Linq;
using System.Threading.Tasks;

namespace Assets.Scripts.CL
{
    public class Study
    {
        /// <summary>
        /// The serialized fields are the only stored state; the JsonIgnore properties below expose
        /// them without writing a second copy into the JSON.
        /// </summary>
        [JsonProperty] protected long id;
        [JsonProperty] protected string label;
        [JsonProperty] protected string description;
        [JsonProperty] protected string logo;
        [JsonProperty] protected List<BlockData> blocksData;
        [JsonProperty] protected HashSet<string> themes;
        [JsonProperty] protected HashSet<string> tags;
        [JsonProperty] protected HashSet<string> products;
        [JsonProperty] protected HashSet<string> options;
        [JsonProperty] protected RejectReason review;

        public const string PUPIL_EDITING = "pupil_editing";
        private const string RESOLUTION_WIDTH = "resolution_width";
        private const string CELL_SIZE = "cell_size";
        private const string GAP_SIZE = "gap_size";
        
        private const string SENSOR_DIGITIZATION_PREFERENCES_BY_PAGES = "sensor_digitization_preferences";
        private const string OSCILLOGRAPH_PREFERENCES_BY_PAGES = "oscillograph_preferences";
        private const string SOUND_PREFERENCES_BY_PAGES = "sound_preferences";
        
        /// <summary>
        /// Separates the key from the value in option strings, and the filter type from the ID in
        /// tag strings.
        /// </summary>
        private const string DELIMITER = ":";

        [JsonIgnore]
        public RejectReason Review => review;
        /// <summary>
        /// The collections are returned by reference, so a caller that modifies them changes the
        /// study itself.
        /// </summary>
        [JsonIgnore]
        public HashSet<string> Options => options;
        [JsonIgnore]
        public HashSet<string> Products => this.products;
        [JsonIgnore]
        public HashSet<string> Tags => tags;
        [JsonIgnore]
        public HashSet<string> Themes => themes;
        [JsonIgnore]
        public List<BlockData> BlocksData => blocksData;
        [JsonIgnore]
        public string Logo => logo;
        [JsonIgnore]
        public string Description => description;
        [JsonIgnore]
        public string Label => label;
        [JsonIgnore]
        public long ID => id;

        public static Study CreateStudy()
        {
            var study = new Study();
            return study;
        }

        /// <summary>
        /// Every collection starts empty and the review starts as RejectReason.Empty(), so callers
        /// can add items without null checks.
        /// </summary>
        public Study()
        {
            this.id = -1;
            this.description = "";
            this.label = "";
            this.logo = "";
            this.blocksData = new List<BlockData>();
            this.tags = new HashSet<string>();
            this.options = new HashSet<string>();
            this.themes = new HashSet<string>();
            this.review = RejectReason.Empty();
            this.products = new HashSet<string>();
        }

        /// <summary>
        /// Stores the given collections by reference, without copying them.
        /// </summary>
        public Study(long id, string label, string description, string logo, List<BlockData> blocksData, HashSet<string> themes, HashSet<string> tags, HashSet<string> products, HashSet<string> options, RejectReason review)
        {
            this.id = id;
            this.label = label;
            this.description = description;
            this.logo = logo;
            this.blocksData = blocksData;
            this.themes = themes;
            this.tags = tags;
            this.products = products;
            this.options = options;
            this.review = review;
        }

        /// <summary>
        /// Copies origin under a new ID. The block list and the sets are new collections, so adding
        /// or removing entries on the copy leaves the origin's collections untouched.
        /// </summary>
        public Study(Study origin, long id)
        {
            this.id = id;
            this.label = origin.label;
            this.description = origin.description;
            this.logo = origin.logo;
            this.blocksData = new List<BlockData>(origin.blocksData);
            this.themes = new HashSet<string>(origin.themes);
            this.tags = new HashSet<string>(origin.tags);
            this.products = new HashSet<string>(origin.products);
            this.options = new HashSet<string>(origin.options);
            this.review = new RejectReason(origin.review);
        }

        /// <summary>
        /// Keeps origin's ID and metadata but uses the given block list itself, not a copy; the
        /// sets and the review are copied as in the constructor above.
        /// </summary>
        public Study(Study origin, List<BlockData> blocksData)
        {
            this.id = origin.id;
            this.label = origin.label;
            this.description = origin.description;
            this.logo = origin.logo;
            this.blocksData = blocksData;
            this.themes = new HashSet<string>(origin.themes);
            this.tags = new HashSet<string>(origin.tags);
            this.products = new HashSet<string>(origin.products);
            this.options = new HashSet<string>(origin.options);
            this.review = new RejectReason(origin.review);
        }

        public Study(JObject jObject)
        {
            // Absent arrays become empty collections and an absent review becomes
            // RejectReason.Empty(), so later code never meets a null collection.
            id = jObject.Value<long>("id");
            description = jObject.Value<string>("description");
            label = jObject.Value<string>("label");
            logo = jObject.Value<string>("logo");
            tags = new HashSet<string>(jObject.Value<JArray>("tags")?.ToObject<HashSet<string>>() ?? new HashSet<string>());
            options = new HashSet<string>(jObject.Value<JArray>("options")?.ToObject<HashSet<string>>() ?? new HashSet<string>());
            themes = new HashSet<string>(jObject.Value<JArray>("themes")?.ToObject<HashSet<string>>() ?? new HashSet<string>());
            products = new HashSet<string>(jObject.Value<JArray>("products")?.ToObject<HashSet<string>>() ?? new HashSet<string>());
            review = jObject.Value<JObject>("review") != null ? new RejectReason(jObject.Value<JObject>("review")) : RejectReason.Empty();
            blocksData = new List<BlockData>(jObject.Value<JArray>("blocksData")?.ToObject<List<BlockData>>() ?? new List<BlockData>());
        }

        
        public void SetID(long id)
        {
            this.id = id;
        }
        public void SetLabel(string label)
        {
            this.label = label;
        }
        public void SetDescription(string description)
        {
            this.description = description;
        }

        public void SetLogo(string logo)
        {
            this.logo = logo;
        }

        /// <summary>
        /// Adds to the existing tags rather than replacing them; a tag with filter type T and ID 7
        /// is stored as "T:7".
        /// </summary>
        public void SetTags(List<StudyTagData> tagDatas)
        {
            foreach (var tag in tagDatas)
            {
                this.tags.Add($"{tag.FilterType}{DELIMITER}{tag.Id}");
            }
        }

        /// <summary>
        /// Reverses SetTags: "T:7" splits into type "T" and ID "7". The ID goes to LanguageControl
        /// for the display text, and the type goes to StudyTagsHolder for the filter type. A tag
        /// with no colon makes idAndType[1] throw IndexOutOfRangeException.
        /// </summary>
        public List<StudyTagData> GetTags()
        {
            var tags = new List<StudyTagData>();
            
            foreach (var tag in this.tags)
            {
                var idAndType = tag.Split(':');
                tags.Add(
                    new StudyTagData(
                        idAndType[1], 
                        LanguageControl.languagecontrol.GetbyIndex(idAndType[1]), 
                        StudyTagsHolder.Instance.GetTypeOfFilterByTag(idAndType[0])));
            }

            return tags;
        }
        
        /// <summary>
        /// Stored in options as resolution_width:&lt;value&gt;; setting it again replaces the
        /// earlier entry.
        /// </summary>
        public void SetOriginalResolutionWidth(int width)
        {
            SetOptionInt(RESOLUTION_WIDTH, width);
        }

        public bool TryGetOriginalResolutionWidth(out int width)
        {
            return TryGetOptionInt(RESOLUTION_WIDTH, out width);
        }

        /// <summary>
        /// String preferences are stored whole after the key, so they may themselves contain
        /// further colons.
        /// </summary>
        public void SetSensorDigitizationPreferences(string sensorDigitizationPreferences)
        {
            SetOptionString(SENSOR_DIGITIZATION_PREFERENCES_BY_PAGES, sensorDigitizationPreferences);
        }
        
        public bool TryGetOriginalSensorDigitizationPreferences(out string sensorDigitizationPreferences)
        {
            return TryGetOptionString(SENSOR_DIGITIZATION_PREFERENCES_BY_PAGES, out sensorDigitizationPreferences);
        }
        
        public void SetSensorOscillographPreferences(string oscillographPreferences)
        {
            SetOptionString(OSCILLOGRAPH_PREFERENCES_BY_PAGES, oscillographPreferences);
        }
        
        public bool TryGetOriginalOscillographPreferences(out string oscillographPreferences)
        {
            return TryGetOptionString(OSCILLOGRAPH_PREFERENCES_BY_PAGES, out oscillographPreferences);
        }
        
        public void SetSensorSoundPreferences(string soundPreferences)
        {
            SetOptionString(SOUND_PREFERENCES_BY_PAGES, soundPreferences);
        }
        
        public bool TryGetOriginalSoundPreferences(out string soundPreferences)
        {
            return TryGetOptionString(SOUND_PREFERENCES_BY_PAGES, out soundPreferences);
        }
        
        public void SetOriginalCellSize(int size)
        {
            SetOptionInt(CELL_SIZE, size);
        }

        public bool TryGetOriginalCellSize(out int size)
        {
            return TryGetOptionInt(CELL_SIZE, out size);
        }
        
        public void SetOriginalGapSize(int size)
        {
            SetOptionInt(GAP_SIZE, size);
        }
        
        public bool TryGetOriginalGapSize(out int size)
        {
            return TryGetOptionInt(GAP_SIZE, out size);
        }

        /// <summary>
        /// Takes the first option the set enumerates whose text contains the key anywhere, not only
        /// at the start, and parses the part between the first and second colon, so "cell_size:32"
        /// gives 32. A non-numeric part makes int.Parse throw FormatException. When nothing
        /// matches, value is 0 and the result is false.
        /// </summary>
        private bool TryGetOptionInt(string option, out int value)
        {
            var opt = this.options.FirstOrDefault(opt => opt.Contains(option));
            if (opt != null)
            {
                value = int.Parse(opt.Split(DELIMITER)[1]);
                return true;
            }
            value = 0;
            return false;
        }
        /// <summary>
        /// Removes every option containing the key, logging an error with the count if any existed,
        /// then adds the new key:value entry, so the next lookup finds only this value.
        /// </summary>
        private void SetOptionInt(string option, int value)
        {
            int count = this.options.RemoveWhere(opt => opt.Contains(option));
            if (count > 0)
                Debug.LogError($"SetOptionInt: {option} {value}. Removed {count} existing strings");
            this.options.Add($"{option}{DELIMITER}{value}");
        }
        
        /// <summary>
        /// Unlike the integer version, this takes everything after the first colon, so
        /// "sound_preferences:a:b" yields "a:b"; when nothing matches, value is an empty string.
        /// </summary>
        private bool TryGetOptionString(string option, out string value)
        {
            var opt = this.options.FirstOrDefault(opt => opt.Contains(option));
            if (opt != null)
            {
                int delimPlace = opt.IndexOf(DELIMITER) + 1;
                value = opt.Substring(delimPlace, opt.Length - delimPlace);
                return true;
            }
            value = "";
            return false;
        }
        private void SetOptionString(string option, string value)
        {
            int count = this.options.RemoveWhere(opt => opt.Contains(option));
            if (count > 0)
                Debug.LogError($"SetOptionString: {option} {value}. Removed {count} existing strings");
            this.options.Add($"{option}{DELIMITER}{value}");
        }
        
        private bool TryGetOptionBool(string option, out bool value)
        {
            var opt = this.options.FirstOrDefault(opt => opt.Contains(option));
            if (opt != null)
            {
                value = bool.Parse(opt.Split(DELIMITER)[1]);
                return true;
            }
            value = false;
            return false;
        }
        private void SetOptionBool(string option, bool value)
        {
            int count = this.options.RemoveWhere(opt => opt.Contains(option));
            if (count > 0)
                Debug.LogError($"SetOptionBool: {option} {value}. Removed {count} existing strings");
            this.options.Add($"{option}{DELIMITER}{value}");
        }
        
        
        /// <summary>
        /// Collects the first data entry of every image, video and audio block, plus every
        /// attachment value from all blocks, then checks each file in turn. A file counts as
        /// present if PictureRepository finds it for this dlc and study, or, only when that fails,
        /// if SoundResourceLoader finds it. The method returns false at the first file found by
        /// neither, and true when every file is found or there are none.
        /// </summary>
        public async Task<bool> CheckStudyMedia(long studyID, string dlc)
        {
            List<string> totalFileNames = new List<string>();

            foreach (BlockData block in BlocksData)
            {
                var type = block.Type;
                if (type == "image" || type == "video" || type == "audio" )
                {
                    string file = block.Data[0];
                    totalFileNames.Add(file);
                }
            }

            // Attachments are gathered in a second pass, so their files are checked after all the
            // block files.
            foreach (BlockData block in BlocksData)
            {
                if (block.TryGetAttachments(out var attachments))
                {
                    foreach (var file in attachments.Values)
                    {
                        totalFileNames.Add(file);
                    }
                }
            }
            
            foreach (var file in totalFileNames)
            {
                if (!await PictureRepository.Instance.HasMediaInResourcesOrOtherDirs(dlc, studyID, file) && !SoundResourceLoader.Instance.HasMediaOnHddOrCustomOrTempDirs(file))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the largest ID from TryGetID's second item across the blocks, or -1 when there
        /// are no blocks; IDs 3, 7 and 5 give 7.
        /// </summary>
        public int GetMaxBlockID()
        {
            int maxID = -1;
            foreach (BlockData block in BlocksData)
            {
                int id = block.TryGetID().Item2;
                if (id > maxID) maxID = id;
            }
            return maxID;
        }

    }
}
