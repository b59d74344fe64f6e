using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Core
{
	public class UpdaterParameters
	{
		IEnumerable<string> _references = Enumerable.Empty<string>();
		IEnumerable<string> _defines = Enumerable.Empty<string>();

		/// <summary>
		/// Paths of the assemblies the scripts are compiled against.
		/// </summary>
		public IEnumerable<string> References
		{
			get { return _references; }
			set { _references = value ?? Enumerable.Empty<string>(); }
		}

		/// <summary>
		/// Conditional compilation symbols.
		/// </summary>
		public IEnumerable<string> Defines
		{
			get { return _defines; }
			set { _defines = value ?? Enumerable.Empty<string>(); }
		}
	}
}
