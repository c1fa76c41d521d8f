/*
 * Base for identifiable objects that carry a full name, a kind reported by each subclass and a
 * per-instance cache keyed by Type, with a comparer that orders them by full name and a matching
 * collection type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SharedCore.Model;

namespace DalviDex.AssistedLiving.Model
{
	public abstract class RenritoObjectHolder : IdentifiableObject
	{
		/// <summary>
		/// Holds one object per Type key, and reads and writes from several threads are allowed.
		/// </summary>
		public ConcurrentDictionary<Type, Object> ObjectHolderCache { get; } = new ConcurrentDictionary<Type, Object>();
        public String Fullname { get; set; } = string.Empty;

        public abstract RenritoObjectHolderType GetRenritoObjectHolderType();
    }

    public class RenritoObjectHolderComparer<T> : IComparer<T> where T : RenritoObjectHolder
    {
        private readonly bool Ascending;

        public RenritoObjectHolderComparer(bool ascending)
        {
            this.Ascending = ascending;
        }

        public int Compare(T x, T y)
		{
            var fullnameX = x.Fullname;
            var fullnameY = y.Fullname;
            // String.CompareTo compares culture-sensitively; multiplying by -1 flips the order, so
            // "Ann" against "Bob" is negative ascending and positive descending.
            return fullnameX.CompareTo(fullnameY) * (Ascending ? 1 : -1);
		}
    }

    public class RenritoObjectHolderCollection<T> : IdentifiableObjectCollection<T> where T : RenritoObjectHolder, new ()
	{
    }
}
