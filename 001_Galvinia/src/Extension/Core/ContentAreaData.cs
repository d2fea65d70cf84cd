namespace Galvinia.Extension.Core
{
	using System.Collections.Generic;
	using Galvinia.Extension.Common;
	using Galvinia.Extension.Enterprise;
	using System;
    using System.Xml.Serialization;

    [Serializable()]
    [XmlRoot(ElementName = "ca")]
    public class ContentAreaData : IExtensionTransfer<ContentAreaData>
	{

		private string _ID;
		private string _Description;
		private List<ContentFunctionData> _ContentFunctions;
		private ExtensionPageData _ExtensionPageData;

		/// <summary>
		/// This is the owning page data. When it is set, inserts and removals through this class
		/// raise its notification methods.
		/// </summary>
		internal ExtensionPageData ExtensionPageData
		{
			get { return _ExtensionPageData; }
			set { _ExtensionPageData = value; }
		}

		/// <summary>
		/// The list is created here so that deserialization and FunctionCount never see a null
		/// list.
		/// </summary>
		public ContentAreaData() 
		{
			_ContentFunctions = new List<ContentFunctionData>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentAreaData"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="description">The description.</param>
		public ContentAreaData(string id, string description) : this()
		{
			_ID = id;
			_Description = description;
		}

		[XmlAttribute(Namespace = "", AttributeName = "desc")]
		public string Description
		{
			get { return _Description; }
			set { _Description = value; }
		}

		[XmlAttribute(Namespace = "", AttributeName = "id")]
		public string ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		[XmlElement(ElementName = "cf")]
		public virtual List<ContentFunctionData> ContentFunctions
		{
			get { return _ContentFunctions; }
			set { _ContentFunctions = value; }
		}

		[XmlIgnore]
		public int FunctionCount
		{
			get
			{
				return _ContentFunctions.Count;
			}
		}

		public ContentAreaData Clone()
		{
			ContentAreaData contentAreaData = new ContentAreaData();

			contentAreaData._ID = this.ID;
			contentAreaData._Description = this.Description;
			
			// now, clone all the content functions
			for (int i = 0; i < this.FunctionCount; i++)
			{
				// Each function is cloned deeply. The owning ExtensionPageData is not copied, so
				// the clone raises no notifications until an owner is assigned.
				contentAreaData.ContentFunctions.Add(this.ContentFunctions[i].Clone());
			}

			return contentAreaData;
		}
		
		
		/// <summary>
		/// Insert the specified function at the index.
		/// </summary>
		/// <param name="contentFunction">The function.</param>
		/// <param name="index">The index.</param>
		public void InsertContentFunction(ContentFunctionData contentFunction, int index)
		{
			// Index can range from 0 to FunctionCount, so inserting at Count appends. For example,
			// with 3 functions, index 3 appends and index 4 is ignored silently.
			if (index > -1 && index <= this.FunctionCount)
			{
				_ContentFunctions.Insert(index, contentFunction);

				// now fire event to notify
				if (_ExtensionPageData != null)
				{
					_ExtensionPageData.OnContentFunctionDataInserted(this, contentFunction);
				}
			}
		}

		/// <summary>
		/// Gets the content function.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public ContentFunctionData GetContentFunction(int index)
		{
			if (index > -1 && index < this.FunctionCount)
			{
				return (_ContentFunctions[index]);
			}
			return null;
		}

        /// <summary>
        /// Removes the content function.
        /// </summary>
		/// <param name="contentFunction">The function.</param>
		public void RemoveContentFunction(ContentFunctionData contentFunction)
		{
			if (_ContentFunctions.Contains(contentFunction))
			{
				_ContentFunctions.Remove(contentFunction);

				// now fire event to notify
				// we do not need the index as long as we have the function.
				if(_ExtensionPageData != null)
				{	
					_ExtensionPageData.OnContentFunctionDataRemoved(this, contentFunction);
				}
			}
		}

        /// <summary>
        /// Removes the content function at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveContentFunctionAt(int index)
        {
            if (index > -1 && index < FunctionCount)
            {
                // Unlike RemoveContentFunction, this and Clear do not notify the owning page data.
                _ContentFunctions.RemoveAt(index);
            }
        }

        /// <summary>
        /// Clears all the content functions from the content area.
        /// </summary>
        public void Clear()
        {
            _ContentFunctions.Clear();
        }

        private static readonly Logger logger = new Logger(typeof(ContentAreaData));

        /// <summary>
        /// To the exportable data.
        /// </summary>
        public void ToExportableData()
        {
            foreach (ContentFunctionData contentFunctionData in ContentFunctions)
            {
                contentFunctionData.ToExportableData();
            }
        }

        /// <summary>
        /// To the importable data.
        /// </summary>
        /// <param name="linkMap">The link map.</param>
        public void ToImportableData(ref IDictionary<Guid, Guid> linkMap)
        {
            foreach (ContentFunctionData contentFunctionData in ContentFunctions)
            {
                contentFunctionData.ToImportableData(ref linkMap);
            }
        }

        /// <summary>
        /// Rebuilds the extension link.
        /// </summary>
        /// <returns></returns>
        public bool RebuildExtensionLink()
        {
            bool bSuccess = true;
            foreach (ContentFunctionData contentFunctionData in ContentFunctions)
            {
                // Every function is rebuilt even after a failure. The &= means the result is true
                // only if all of them succeeded.
                bSuccess &= contentFunctionData.RebuildExtensionLink();
            }
            return bSuccess;
        }
    }
}
