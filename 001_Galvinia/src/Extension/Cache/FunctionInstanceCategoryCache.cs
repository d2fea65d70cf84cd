/*
 * A cache that keeps categories in its own dictionary rather than in the runtime cache. The base
 * constructor still creates the namespace marker, but the base clearing methods do not touch the
 * dictionary. Only Clear empties it.
 */
namespace Galvinia.Extension.Cache
{
    using System.Collections.Generic;
    using static global::Galvinia.Extension.Core.ExtensionGeneric;
    using global::Galvinia.Extension.Core;

    public class FunctionInstanceCategoryCache : BaseCache
    {
        private Dictionary<int, ContentFunctionInstanceCategory> _mappingTable;
        public const string CachePrefixKey = "Composer::FunctionInstanceCategory::";

        public FunctionInstanceCategoryCache() : base("Composer::FunctionInstanceCategory::")
        {
            this._mappingTable = new Dictionary<int, ContentFunctionInstanceCategory>();
        }

        public void Clear()
        {
            this._mappingTable.Clear();
        }

        /// <summary>
        /// Adds the key, or overwrites its value if the key is already present, so duplicate
        /// inserts never throw.
        /// </summary>
        public void Insert(int key, ContentFunctionInstanceCategory value)
        {
            if (this._mappingTable.ContainsKey(key))
            {
                this._mappingTable[key] = value;
            }
            else
            {
                this._mappingTable.Add(key, value);
            }
        }

        public bool TryGetValue(int key, out ContentFunctionInstanceCategory value)
        {
            return this._mappingTable.TryGetValue(key, out value);
        }
    }
}
