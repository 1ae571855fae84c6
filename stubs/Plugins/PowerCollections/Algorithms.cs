// Stand-in for Wintellect.PowerCollections' Algorithms (stubs/Plugins): RandomShuffle alone, as a Fisher-Yates shuffle into a new array.
using System.Collections.Generic;
using System.Linq;

namespace Wintellect.PowerCollections
{
	public static class Algorithms
	{
		// The engine's Random offers only a float range, so shuffles draw from their own source (the host may seed it).
		public static System.Random Source = new System.Random();

		public static T[] RandomShuffle<T>(this IEnumerable<T> collection)
		{
			T[] Result = collection.ToArray();
			for (int i = Result.Length - 1; i > 0; i--)
			{
				int j;
				lock (Source)
				{
					j = Source.Next(i + 1);
				}
				T Swap = Result[i];
				Result[i] = Result[j];
				Result[j] = Swap;
			}
			return Result;
		}
	}
}
