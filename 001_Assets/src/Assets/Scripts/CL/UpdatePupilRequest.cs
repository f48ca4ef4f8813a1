/*
 * Request data with a pupil's id, name, schools and teachers, set only through the constructor.
 * The constructor keeps the caller's lists rather than copies, so later changes to them show here
 * too. Schools gives read-only access to the school list, and JsonIgnore makes Newtonsoft's
 * serializer skip that property.
 */
using System.Collections.Generic;
using Assets.Scripts.UI.Controllers;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.CL
{
    [System.Serializable]
    public class UpdatePupilRequest
    {
        [SerializeField] internal long id;
        [SerializeField] internal string name;
        [SerializeField] private List<string> schools;
        [SerializeField] private List<string> teachers;
        
        [JsonIgnore]
        public IReadOnlyList<string> Schools => schools;

        public UpdatePupilRequest(long id, string name, List<string> schools, List<string> teachers)
        {
            this.id = id;
            this.name = name;
            this.schools = schools;
            this.teachers = teachers;
        }
    }
}
