using System;
using System.Data;

namespace Framework
{
    /// <summary>
    /// Provides an alternative cache to <see cref="MemberPathCache"/> by using 
    /// a small fixed size array.  
    /// 
    /// it will contain at most the number of items given to the constructor and will push out the 
    /// oldest added item when adding a new item when full.
    /// </summary>
    /// <remarks>
    /// Note that this class is not thread safe and should be instanced as a 
    /// member per usage needing it, so it won't be static.
    /// </remarks>
    public class LocalMemberPathCache
    {
        /// <summary>
        /// Struct to hold the values of the current used member path
        /// </summary>
        private struct LastUsedMemberPath
        {
            /// <summary>
            /// Type
            /// </summary>
            public Type Type;

            /// <summary>
            /// Path
            /// </summary>
            public String MemberPath;

            /// <summary>
            /// Getter
            /// </summary>
            public GenericGetter Getter;
        }

        /// <summary>
        /// Ring buffer of recent lookups; nextSlot is the next slot to write, so the entry just
        /// before it is the newest.
        /// </summary>
        private readonly LastUsedMemberPath[] lastUsedList;
        private Int32 nextSlot;

        /// <summary>
        /// Class Constructor
        /// </summary>
        public LocalMemberPathCache(Int32 count)
        {
            // A count of zero makes the modulo in GetValue divide by zero, and the catch then
            // returns null whenever a getter has been built.
            lastUsedList = new LastUsedMemberPath[count];
        }

        /// <summary>
        /// Get Value for a MemberPath inside a target
        /// </summary>
        public Object GetValue(Object target, String memberPath)
        {
            // Returns the target itself for an empty path, or null for a null target.
            if (String.IsNullOrEmpty(memberPath) || target == null)
                return target;

            try
            {
                Type type = target.GetType();

                int slot = nextSlot;
                // Searches from newest to oldest; a slot with no type means nothing older has been
                // stored, so the search stops. Example: with count 3 and nextSlot 1, slots 0, 2
                // and 1 are checked in that order.
                for (int searchIndex = 0; searchIndex < lastUsedList.Length; searchIndex++)
                {
                    slot--;
                    if (slot < 0)
                        slot += lastUsedList.Length;

                    LastUsedMemberPath current = lastUsedList[slot];
                    if (current.Type == null) // default(Type)
                        break; // not found, empty space.

                    if (current.MemberPath == memberPath && current.Type == type)
                        return current.Getter(target);
                }

                // The shared MemberPathCache is still consulted on a local miss, so the getter is
                // built only once for each type and path.
                GenericGetter currentGetter = MemberPathCache.GetAccessor(type, memberPath);
                if (currentGetter == null)
                {
                    // Table rows have no member for a column name, so the column lookup is tried
                    // before the reflection walk; these results are never stored locally.
                    if (target is DataRowView)
                        return GetDataRowValue(memberPath, ((DataRowView)target).Row);
                    if (target is DataRow)
                        return GetDataRowValue(memberPath, (DataRow)target);

                    return MemberPathCache.ManualGetter(target, memberPath);
                }

                LastUsedMemberPath entry = new LastUsedMemberPath
                {
                    Type = type,
                    MemberPath = memberPath,
                    Getter = currentGetter
                };

                // Overwrites the oldest entry once the ring is full; the modulo wraps nextSlot
                // back to zero.
                lastUsedList[nextSlot] = entry;
                nextSlot = (nextSlot + 1) % lastUsedList.Length;

                return currentGetter(target);
            }
            catch
            {
                return null;
            }
        }

        private static Object GetDataRowValue(String name, DataRow row)
        {
            // The Columns indexer returns null for an unknown name, so a missing column gives null
            // instead of throwing.
            DataColumn column = row.Table.Columns[name];
            if (column == null)
                return null;

            return row[column];
        }
    }
}
