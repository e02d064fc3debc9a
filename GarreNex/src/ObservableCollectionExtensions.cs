/*
 * Removes every matching element in place, scanning from the end so that each removal never shifts
 * indexes not yet visited.
 */
using System.Collections.ObjectModel;

namespace GarreNex
{
	public static class ObservableCollectionExtensions
	{
		public static void RemoveAll<T>(this ObservableCollection<T> collection, System.Func<T, bool> condition)
		{
			for (int i = collection.Count - 1; i >= 0; i--)
			{
				if (condition(collection[i]))
				{
					collection.RemoveAt(i);
				}
			}
		}
	}
}
