/*
 * Quest definition with speeches, conditions, prerequisite and follow-up quest ids, rewards and
 * flags. Both constructors copy each list into a new list, so a copied quest can change its lists
 * without touching the source, though the Condition objects are shared. Condition keeps robot
 * arguments inside its item string. That string is parsed on demand into a target, an exclude set
 * and optional dX and dY offsets, which IsLocationDifferent compares against a position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class QuestData : MongoDbData {
    /// <summary>
    /// The item string "target=door;exclude=a,b;dx=120;dy=40" gives target "door", exclude {a, b},
    /// dX 120 and dY 40; unknown names are ignored.
    /// </summary>
    [Serializable]
    public class Condition {
        private const char ARG_DELIMITER = ';';
        private const char NAME_VALUE_DELIMITER = '=';
        private const char VALUE_LIST_DELIMITER = ',';
        private const string TARGET = "target";
        private const string EXCLUDE = "exclude";
        private const string DX = "dx";
        private const string DY = "dy";

        // Absolute pixel values are too strict with different devices. Note this assumption:
        // This epsilon is in relation to the height/width of the screen.
        private const float EPSION_X = 0.1f;
        private const float EPSION_Y = 0.1f;
        private const float ABS_EPSILON = 10;

        public string type;
        public int quantity;
        public string item;

        /// <summary>
        /// NaN marks an offset that the item string did not supply.
        /// </summary>
        private float dX = float.NaN;
        private float dY = float.NaN;
        
        private string target;

        private HashSet<string> exclude;

        /// <summary>
        /// Parses item on first read while exclude is null; if item has no exclude pair, the set
        /// stays null and every read parses again. item must be non-null.
        /// </summary>
        [JsonIgnore]
        public HashSet<string> Exclude {
            get {
                if (exclude == null) {
                    CreateRobotVariables();
                }
                return exclude;
            }
        }

        /// <summary>
        /// Parses item whenever target is still empty, so a string without a target pair is parsed
        /// on each read.
        /// </summary>
        [JsonIgnore]
        public string Target {
            get {
                if (string.IsNullOrEmpty(target)) {
                    CreateRobotVariables();
                }
                return target;
            }
        }

        /// <summary>
        /// Reads the field without parsing, so it returns false until Exclude, Target or
        /// CreateRobotVariables has run.
        /// </summary>
        public bool isExcluded(string id) => exclude != null && exclude.Contains(id);

        /// <summary>
        /// Each pair is split on '=' and a known name needs a value after it; a later pair with the
        /// same name overwrites an earlier one.
        /// </summary>
        public void CreateRobotVariables() {
            var variablesPairs = item.Split(ARG_DELIMITER);

            foreach (var pair in variablesPairs) {
                var variableSplit = pair.Split(NAME_VALUE_DELIMITER);

                if (variableSplit[0] == TARGET) {
                    target = variableSplit[1];
                } else if (variableSplit[0] == EXCLUDE) {
                    var excludedIds = variableSplit[1].Split(VALUE_LIST_DELIMITER);
                    exclude = new HashSet<string>(excludedIds);
                } else if (variableSplit[0] == DX) {
                    try {
                        // A value that fails to parse is ignored, leaving dX as it was; the same
                        // holds for dY below.
                        dX = float.Parse(variableSplit[1], CultureInfo.InvariantCulture);
                    } catch (Exception e) {
                        // Invalid float
                    }
                } else if (variableSplit[0] == DY) {
                    try {
                        dY = float.Parse(variableSplit[1], CultureInfo.InvariantCulture);
                    } catch (Exception e) {
                        // Invalid float
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when neither offset was given.
        /// </summary>
        public bool IsLocationDifferent(Vector2 position) {
            
            // If no data submitted, always return true
            if (float.IsNaN(dX) && float.IsNaN(dY)) {
                return true;
            }

            if (float.IsNaN(dY)) {
                return IsOutsideEpsilon(position.x, dX, EPSION_X);
            }

            if (float.IsNaN(dY)) {
                return IsOutsideEpsilon(position.y, dY, EPSION_Y);
            }
            
            // With both offsets given, a move outside tolerance on either axis counts as
            // different.
            return IsOutsideEpsilon(position.x, dX, EPSION_X) || IsOutsideEpsilon(position.y, dY, EPSION_Y);
        }

        // Better to return outside epsilon instead of inside to handle both NaNs
        private bool IsOutsideEpsilon(float position, float target, float epsion) {
            // The tolerance is the larger of 10% of |target| and 10. For target 200 it is 20, so
            // position 215 is inside and 225 is outside; for target 50 it is 10.
            return Mathf.Abs(position - target) > Mathf.Max(Mathf.Abs(target * epsion), ABS_EPSILON);
        }
    }

    /// <summary>
    /// A value type, so copying the rewards list copies each reward.
    /// </summary>
    [Serializable]
    public struct Reward
    {
        public string item;
        public int quantity;
        public int score;
    }

    public QuestSpeeches speeches;
    public List<Condition> conditions;
    public List<string> requireQuests;
    public List<string> openQuests;
    public List<Reward> rewards;
    public string terminator;
    public string type;
    public string name;
    public bool hidden;

    /// <summary>
    /// oldData, its speeches and each of its lists must be non-null, or the copy throws.
    /// </summary>
    public QuestData(QuestData oldData) {
        _id = oldData._id;
        version = oldData.version;
        dlc = oldData.dlc;
        name = oldData.name;
        type = oldData.type;
        speeches = new QuestSpeeches(oldData.speeches);
        conditions = new List<Condition>(oldData.conditions);
        requireQuests = new List<string>(oldData.requireQuests);
        openQuests = new List<string>(oldData.openQuests);
        rewards = new List<Reward>(oldData.rewards);
        terminator = oldData.terminator;
        hidden = oldData.hidden;
    }

    /// <summary>
    /// Newtonsoft matches parameters to JSON keys by name, so "id" fills _id; speeches and every
    /// list must be present in the JSON, because each is copied here.
    /// </summary>
    [JsonConstructor]
    public QuestData(
        string id,
        int version,
        string dlc,
        string name,
        string type, 
        QuestSpeeches speeches, 
        List<Condition> conditions,
        List<string> requireQuests,
        List<string> openQuests,
        List<Reward> rewards,
        string terminator, 
        bool hidden) {
        _id = id;
        this.version = version;
        this.dlc = dlc;
        this.name = name;
        this.type = type;
        this.speeches = new QuestSpeeches(speeches);
        this.conditions = new List<Condition>(conditions);
        this.requireQuests = new List<string>(requireQuests);
        this.openQuests = new List<string>(openQuests);
        this.rewards = new List<Reward>(rewards);
        this.terminator = terminator;
        this.hidden = hidden;
    }

}
