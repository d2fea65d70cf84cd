/*
 * Keeps an ordered list of ExtensionContentArea controls on top of CollectionBase, with typed
 * wrappers over its inner List. The base class sends every add, insert and set through OnValidate,
 * which is the only hook here with a body.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using Galvinia.Extension.UI.WebControls;
namespace Galvinia.Extension.Core
{

	public class ContentAreaCollection : CollectionBase
	{

		public ExtensionContentArea this[int index]
		{
			get { return ((ExtensionContentArea)List[index]); }
			set { List[index] = value; }
		}

		public int Add(ExtensionContentArea value)
		{
			return (List.Add(value));
		}

		public int IndexOf(ExtensionContentArea value)
		{
			return (List.IndexOf(value));
		}

		public void Insert(int index, ExtensionContentArea value)
		{
			List.Insert(index, value);
		}

		public void Remove(ExtensionContentArea value)
		{

			List.Remove(value);
		}

		public bool Contains(ExtensionContentArea value)
		{

			return (List.Contains(value));
		}

		protected override void OnInsert(int index, Object value)
		{
		}

		protected override void OnRemove(int index, Object value)
		{
		}

		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
		}

		/// <summary>
		/// The check compares exact types, so a subclass of ExtensionContentArea is rejected with
		/// ArgumentException. A null value passes and can be stored.
		/// </summary>
		protected override void OnValidate(Object value)
		{
			if (value != null && value.GetType() != typeof(ExtensionContentArea))
				throw new ArgumentException("value must be of type ExtensionContentArea.", "value");
		}
	}
}
