// Stand-in for UnityEngine.Localization.Tables.TableReference / TableEntryReference (Localization package): names of a table and of an entry.
namespace UnityEngine.Localization.Tables
{
    /// <summary>A string table, by collection name.</summary>
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }

        public static implicit operator TableReference(string tableCollectionName)
        {
            return new TableReference { TableCollectionName = tableCollectionName };
        }
    }

    /// <summary>An entry of a table, by key.</summary>
    public struct TableEntryReference
    {
        public string Key { get; private set; }

        public static implicit operator TableEntryReference(string key)
        {
            return new TableEntryReference { Key = key };
        }
    }
}
