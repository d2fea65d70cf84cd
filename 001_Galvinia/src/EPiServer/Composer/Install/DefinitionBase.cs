/*
 * Base for exportable type definitions. The int constructor calls the derived Load to fill the
 * object from a type ID. The parameterless constructor leaves the data to XML deserialization.
 * StatusLog collects the messages written during an import.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace EPiServer.Composer.Install
{
    [Serializable()]
    public abstract class DefinitionBase
    {
        #region Properties
        
        private StringCollection _statusLog = new StringCollection();

        private bool _override;

        /// <summary>
        /// Kept out of the XML, so messages stay with the instance that ran the import.
        /// </summary>
        [XmlIgnore()]
        public StringCollection StatusLog
        {
            get
            {
                return _statusLog;
            }
            set
            {
                _statusLog = value;
            }
        }

        public bool Override
        {
            get
            {
                return _override;
            }
            set
            {
                _override = value;
            }
        }

        #endregion

        #region Methods

        public DefinitionBase(){}
        
        public DefinitionBase(int typeId)
        {
            // A virtual call from the base constructor, so the derived Load runs before the
            // derived constructor's body.
            Load(typeId);
        }

        public abstract void Load(int typeId);

        #endregion
    }

}
