/*
 * Plain data holder for a global function's name, description and language.
 */
using System;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.Core
{
    [Serializable]
    public class GlobalFunctionInfo
    {
        #region Fields

        private string _name;
        private string _description;
        
        #endregion
        
        #region Constructors

        public GlobalFunctionInfo() { }

        /// <summary>
        /// Sets Language to an empty string, while the parameterless constructor leaves it null,
        /// since Language has no null mapping.
        /// </summary>
        public GlobalFunctionInfo(string name, string description)
          : this(name, description, string.Empty)
        { }

        public GlobalFunctionInfo(string name, string description, string language)
        {
            this._name = name;
            this._description = description;
            this.Language = language;
        }
        #endregion

        /// <summary>
        /// Name and Description never return null: a null backing field reads as an empty string,
        /// though the setter stores null as given.
        /// </summary>
        public string Name 
        {
            get
            {
                return (this._name == null) ? string.Empty : this._name;
            }

            set 
            {
                this._name = value;
            }
        }


        public string Description 
        {
            get
            {
                return (this._description == null) ? string.Empty : this._description;
            }

            set
            {
                this._description = value;
            }
        }

        public string Language { get; set; }

    }
}
