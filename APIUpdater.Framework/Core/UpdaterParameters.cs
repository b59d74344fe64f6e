using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Core
{
	public class UpdaterParameters
	{
		/// <summary>
		/// Paths of the assemblies the scripts are compiled against.
		/// </summary>
		public IEnumerable<string> References { get; set; } = Enumerable.Empty<string>();

		/// <summary>
		/// Conditional compilation symbols.
		/// </summary>
		public IEnumerable<string> Defines { get; set; } = Enumerable.Empty<string>();
	}
}
