/*
 * Declares an import/export contract whose log text is kept out of XML serialization.
 */
using System.Xml.Serialization;
using EPiServer.Enterprise;

namespace EPiServer.Composer.Install
{
    public interface IDeployable
    {
        bool Import();

        string Export();

        [XmlIgnore]
        string Log
        {
            get;
        }
    }
}
