/*
 * Holds a list of AccessFunctionType entries that XML serialization writes as repeated
 * AccessFunctionType elements under an AccessFunctionTypeCollection root, and offers list-style
 * access plus lookup by ID. Serialize and Deserialize hand the whole object to Serializer, so the
 * public list property is what round-trips.
 */
namespace Galvinia.Extension.Core
{
	using System.Collections.Generic;
	using Galvinia.Extension.Common;
    using System;
    using System.Xml.Serialization;

    [Serializable()]
    [XmlRootAttribute(Namespace = "", ElementName = "AccessFunctionTypeCollection")]
	public class AccessFunctionTypeCollection : IObjectStore<AccessFunctionTypeCollection>
	{

		public AccessFunctionTypeCollection() { }

		private List<AccessFunctionType> _accessFunctionTypes = new List<AccessFunctionType>();

		[XmlElement(Namespace = "", ElementName = "AccessFunctionType")]
		public List<AccessFunctionType> AccessFunctionTypes
		{
			get { return _accessFunctionTypes; }
			set { _accessFunctionTypes = value; }
		}

		/// <summary>
		/// Indexes the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		public AccessFunctionType this[int index]
		{
			get
			{
				// Out-of-range reads return null instead of throwing; for example, index 3 on a
				// two-item list gives null.
				if (index < 0 || index >= _accessFunctionTypes.Count)
					return null;
				return _accessFunctionTypes[index];
			}
			set
			{
				_accessFunctionTypes[index] = value;
			}
		}

		public void Add(AccessFunctionType value)
		{
			// Add skips a value the list already contains, so repeated adds of one entry keep a
			// single copy; Insert has no such check.
			if (!_accessFunctionTypes.Contains(value))
			{
				_accessFunctionTypes.Add(value);
			}
		}

		public int IndexOf(AccessFunctionType value)
		{
			return _accessFunctionTypes.IndexOf(value);
		}

		public int IndexOf(int FunctionTypeID)
		{
			// Returns the position of the first entry whose ID matches, or -1 when none does.
			foreach (AccessFunctionType t in _accessFunctionTypes)
			{
				if (t.ID == FunctionTypeID)
				{
					return _accessFunctionTypes.IndexOf(t);
				}
			}
			return -1;
		}

		public void Insert(int index, AccessFunctionType value)
		{
			_accessFunctionTypes.Insert(index, value);
		}

		public void Remove(AccessFunctionType value)
		{
			_accessFunctionTypes.Remove(value);
		}

		public bool Contains(AccessFunctionType value)
		{
			return _accessFunctionTypes.Contains(value);
		}

		public AccessFunctionTypeCollection Deserialize(string xml)
		{
			return Serializer.Deserialize<AccessFunctionTypeCollection>(xml);
		}

		public string Serialize()
		{
			return Serializer.Serialize(this);
		}

		private static readonly Logger logger = new Logger(typeof(AccessFunctionTypeCollection));
	}

}
