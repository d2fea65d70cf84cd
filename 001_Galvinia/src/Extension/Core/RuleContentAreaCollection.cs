/*
 * Stores content-area rules as a three-level tree: one RuleType per type ID, each holding
 * RuleContentArea entries per area ID, and each of those listing the allowed function type IDs.
 * Every lookup is a linear scan by ID that takes the first match. AddRule creates missing levels,
 * but removals never prune them, so areas and types can remain empty. The whole tree round-trips
 * as XML through Serializer under a RuleContentAreaCollection root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Galvinia.Extension.Common;
using System;

namespace Galvinia.Extension.Core
{
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "RuleContentAreaCollection")]
    public class RuleContentAreaCollection : List<RuleType>, IObjectStore<RuleContentAreaCollection>
    {
        private static readonly Logger logger = new Logger(typeof (RuleContentAreaCollection));




        public RuleContentAreaCollection()
        {
        }

        public bool ContainsKey(int typeID)
        {
            foreach (RuleType item in this)
            {
                if (item.ID == typeID)
                    return true;
            }
            return false;
        }

        public int IndexOf(int typeID)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == typeID)
                    return i;
            }

            return -1;
        }


       #region Public Functions

        /// <summary>
        /// containsRule
        /// </summary>
        /// <param name="contentAreaID"> name of contentArea</param>
        /// <param name="functionTypeID"> functionType </param>
        public bool ContainsRule(int typeID, string contentAreaID, int functionTypeID)
        {
             // An unknown type ID yields false without creating anything.
             int itemIndex = IndexOf(typeID);
             if (itemIndex == -1)
                 return false;

             return this[itemIndex].ContainsRule(contentAreaID,functionTypeID);
        }

        /// <summary>
        /// Creates whatever levels are missing. For example, on an empty collection AddRule(5,
        /// "Main", 12) appends RuleType 5, gives it area "Main" and adds function 12 to that area;
        /// repeating the call changes nothing.
        /// </summary>
        public void AddRule(int typeID, string contentAreaID, int functionTypeID)
        {
    
            int itemIndex = IndexOf(typeID);
            if (itemIndex == -1)
            {
                RuleType newRuleType = new RuleType();
                newRuleType.ID = typeID;

                Add(newRuleType);
                // Add appended the new item, so it sits at the last index.
                itemIndex = this.Count-1;
            }

            this[itemIndex].AddRule(contentAreaID, functionTypeID);
        }

        /// <summary>
        /// Removes the function type from every area of that one type; areas left empty stay in
        /// place.
        /// </summary>
        public void RemoveRule(int typeID, int functionTypeID)
        {
            int itemIndex = IndexOf(typeID);
            if (itemIndex >= 0)
            {
                this[itemIndex].RemoveRule(functionTypeID);       
            }
        }

        // The content function was deleted and need to be removed from the layout settings
        public void RemoveRuleContentFunction(int functionTypeID)
        {

            foreach (RuleType ruleType in this)
            {
                ruleType.RemoveRule(functionTypeID);
            }
 
        }

        /// <summary>
        /// Drops every area with this ID under the given type, together with its rules.
        /// </summary>
        public void RemoveRuleContentArea(int typeID,  string contentAreaID)
        {
            int itemIndex = IndexOf(typeID);
            if (itemIndex >= 0)
            {
                this[itemIndex].RemoveRuleContentArea(contentAreaID);
            }
        }
       #endregion

       #region Serialization / Deserialization

        /// <summary>
        /// Returns a new collection parsed from the XML and leaves this instance unchanged.
        /// </summary>
        public RuleContentAreaCollection Deserialize(string xml)
        {
            return Serializer.Deserialize<RuleContentAreaCollection>(xml);
        }

        public string Serialize()
        {
            return Serializer.Serialize<RuleContentAreaCollection>(this);
        }
        #endregion
    }

    /// <summary>
    /// The content-area rules of one page type or block type: for each content area, the block
    /// types allowed in it.
    /// </summary>
    [Serializable]
    public class RuleType
    {
        private List<RuleContentArea> _contentAreas = new List<RuleContentArea>();

        [XmlAttribute]
        public int ID { get; set; }

        [XmlElement(ElementName = "ContentArea")]
        public List<RuleContentArea> ContentAreas
        {
            get { return _contentAreas; }
            set { _contentAreas = value; }
        }

        /// <summary>
        /// True only when an area with this ID exists and lists the function type.
        /// </summary>
        public bool ContainsRule(string contentAreaID, int functionTypeID)
        {
            return _contentAreas.Exists(area => area.ID == contentAreaID && area.Contains(functionTypeID));
        }

        public void AddRule(string contentAreaID, int functionTypeID)
        {
            // Uses the first area with a matching ID; if several share that ID, the later ones are
            // never extended.
            RuleContentArea area = _contentAreas.Find(a => a.ID == contentAreaID);
            if (area == null)
            {
                area = new RuleContentArea(contentAreaID);
                _contentAreas.Add(area);
            }
            area.AddRule(functionTypeID);
        }

        public void RemoveRule(int functionTypeID)
        {
            foreach (RuleContentArea area in _contentAreas)
            {
                area.RemoveRule(functionTypeID);
            }
        }

        public void RemoveRuleContentArea(string contentAreaID)
        {
            _contentAreas.RemoveAll(area => area.ID == contentAreaID);
        }
    }
}
