using System.Collections.Generic;
using Boo.Lang.Compiler.Ast;

namespace BooUpdater
{
	// boo's Module.Imports is not populated with the unity/unityscript implicit imports
	// and I am too lazy to create import statements in the module to mimic unityscript's global implicit import/using
	public class ImportCollector : DepthFirstVisitor
	{
		/// <summary>
		/// Shared with the visitor that created it; every import namespace found is added into it.
		/// </summary>
		private readonly ISet<string> _imports;

		public override void OnImport(Import node)
		{
			_imports.Add(node.Namespace);
		}

		public ImportCollector(ISet<string> imports)
		{
			_imports = imports;
		}
	}
}
