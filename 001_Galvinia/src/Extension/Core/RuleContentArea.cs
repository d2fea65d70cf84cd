/*
 * Holds, for one content area ID, the list of block type IDs allowed in that area. It is
 * serialized to XML as a ContentAreaData element with an ID attribute and one ContentFunction
 * element per entry. AddRule, RemoveRule and Contains search the list linearly by ID. AddRule
 * skips IDs already present, so entries stay unique unless a list with duplicates is assigned or
 * deserialized.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Galvinia.Extension.Common;


namespace Galvinia.Extension.Core
{
    [Serializable]
    [XmlRoot(Namespace = "", ElementName = "ContentAreaData") ]
    public class RuleContentArea
    {
        private static readonly Logger logger = new Logger(typeof (RuleContentArea));
        string _contentAreaId;
        List<FunctionDefinition> _contentFunctionTypes = new List<FunctionDefinition>();


        public RuleContentArea()
        {
        }

        /// <summary>
        /// Stores the given list reference itself, so later changes the caller makes to that list
        /// show here; passing null leaves the list null.
        /// </summary>
        public RuleContentArea(string contentAreaId, List<FunctionDefinition> contentFunctionTypes)
        {
            _contentAreaId = contentAreaId;
            _contentFunctionTypes = contentFunctionTypes;
        }

        public RuleContentArea(string contentAreaId)
        {
            _contentAreaId =  contentAreaId;
        }



        [XmlElement(Namespace = "", ElementName = "ContentFunction")]
        public List<FunctionDefinition> ListContentFunctionID
        {
            get { return _contentFunctionTypes; }
            set { _contentFunctionTypes = value; }
        }


        [XmlAttribute(Namespace = "")]
        public string ID
        {
            get { return _contentAreaId; }
            set { _contentAreaId = value; }
        }



        /// <summary>
        /// Returns the position of the first entry with this ID, or -1 when none matches;
        /// RemoveRule relies on the -1.
        /// </summary>
        public int IndexOf(int contentFunctionID)
        {
            for (int i = 0; i < _contentFunctionTypes.Count; i++)
            {
                if (_contentFunctionTypes[i].ID == contentFunctionID)
                    return i;
            }

            return -1;        
        }

        #region Public Functions


        public void AddRule(int functionTypeId)
        {
            if (Contains(functionTypeId) == false)
               _contentFunctionTypes.Add( new FunctionDefinition(functionTypeId));

        }

        /// <summary>
        /// Removes only the first matching entry; an absent ID is ignored.
        /// </summary>
        public void RemoveRule(int functionTypeId)
        {
     
            int itemIndex = IndexOf(functionTypeId);
            if (itemIndex >= 0)
               _contentFunctionTypes.RemoveAt( itemIndex);
        }

        public bool Contains(int functionTypeId)
        {
            foreach (FunctionDefinition typeID in _contentFunctionTypes)
            {
                if (typeID.ID == functionTypeId)
                    return true;
            }
            return false;
        }
        #endregion


    }

    /// <summary>
    /// A block type allowed in a content area.
    /// </summary>
    [Serializable]
    public class FunctionDefinition
    {
        public FunctionDefinition()
        {
        }

        public FunctionDefinition(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Written as the ID attribute of each ContentFunction element.
        /// </summary>
        [XmlAttribute]
        public int ID { get; set; }
    }
}
