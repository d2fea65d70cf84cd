/*
 * Data holders that serialize to JSON: a personalization container with an ID, a default-content
 * flag and its visitor groups, and a visitor group with an ID and name.
 */
using System.Collections.Generic;

namespace Galvinia.Extension.Core.Personalization
{
    public class PersonalizationContainer : IJsonizableObject
    {
        public string ContainerID { get; set; }

        public List<VisitorGroup> VisitorGroupList { get; set;}

        public bool IsDefaultContent{get;set;}

    }

    public class VisitorGroup : IJsonizableObject
    {
        public string VisitorGroupID { get; set; }
        public string VisitorGroupName { get; set; }
    }
}
