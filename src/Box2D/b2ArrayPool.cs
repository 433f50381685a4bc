/*
 * Keeps spare arrays for each element type, grouped by exact length, so they can be reused instead
 * of allocated. Free files an array under its length, and Create hands back the most recently
 * freed array of the requested length.
 */
using System;
using System.Collections.Generic;

namespace Box2D
{
	internal static class b2ArrayPool<T>
	{
		private class PoolEntry
		{
			public int Count;
			public T[][] Elements = new T[4][];

			public void Add(T[] array)
			{
				if (Count == Elements.Length)
				{
					var newElements = new T[Elements.Length * 2][];
					Array.Copy(Elements, newElements, Elements.Length);
					Elements = newElements;
				}

				Elements[Count++] = array;
			}
		}

		static readonly Dictionary<int, PoolEntry> _unused = new Dictionary<int, PoolEntry>();

		public static T[] Create(int length, bool pow)
		{
			PoolEntry entry;

			//get nearest pow 2.
			if (pow)
			{
				// Rounds up to a power of two and never below 2: 5 becomes 8, and 0 or 1 becomes
				// 2.
				int p = 2;
				while (p < length)
					p <<= 1;
				length = p;
			}

			if (_unused.TryGetValue(length, out entry) && entry.Count > 0)
			{
				// A reused array keeps whatever contents it had when it was freed.
				var ret = entry.Elements[--entry.Count];
				entry.Elements[entry.Count] = null;
				return ret;
			}

			// New array
			return new T[length];
		}

		/// <summary>
		/// The old contents are not copied into the new array.
		/// </summary>
		public static void Resize(ref T[] array, int length, bool pow = true)
		{
			b2ArrayPool<T>.Free(array);
			array = Create(length, pow);
		}

		public static void Free(T[] array)
		{
			PoolEntry entry;
			if (!_unused.TryGetValue(array.Length, out entry))
			{
				entry = new PoolEntry();
				_unused.Add(array.Length, entry);
			}

			entry.Add(array);
		}
	}
}
