using SharedCore.Model;

namespace DalviDex.AssistedLiving.DigitalKey.Model
{
	/// <summary>
	/// Access Item Class
	/// </summary>
	public class AccessItem: BaseObject
	{
		/// <summary>
		/// Index for the Access Item on the lock
		/// </summary>
		internal int AccessItemIndex { get; set; }

		internal string LockKeyId { get; set; } = string.Empty;

        internal string Content { get; set; } = string.Empty;
	}

	/// <summary>
	/// Linear search; returns the first item with the given index, or null when none matches.
	/// </summary>
	public class AccessItemCollection : BaseObjectCollection<AccessItem>
	{
		internal AccessItem FindByIndex(int index)
		{
			foreach (AccessItem item in this)
			{
				if (item.AccessItemIndex == index)
				{
					return item;
				}
			}
			return null;
		}
	}
}
