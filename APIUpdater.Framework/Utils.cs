using System.Collections.Generic;

namespace APIUpdater.Framework
{
	public static class Utils
	{
		/// <summary>
		/// The index from which every argument up to the last one is removed, so the call's
		/// argument list can be cut there; argumentCount when the last argument is kept.
		/// </summary>
		public static int StartIndexForSequentialArgumentsRemoval(int argumentCount, IEnumerable<int> removals)
		{
			var removed = new HashSet<int>(removals);
			var start = argumentCount;
			while (start > 0 && removed.Contains(start - 1))
				start--;

			return start;
		}
	}
}
