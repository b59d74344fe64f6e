/*
 * Extends the framework context with per-run update state: a replacement collector built with the
 * tab size, a new resolver, the given language traits, and a compile unit assigned later from
 * inside the assembly.
 */
using Boo.Lang.Compiler.Ast;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;

namespace BooUpdater
{
	public class BooUpdateContext : APIUpdaterContext
	{
		public BooUpdateContext (ConfigurationProvider configuration, int tabSize, BooBasedLanguageTraits traits)
			: base (configuration)
		{
			Collector = new ReplacementCollector(tabSize);
			Resolver = new Resolver();
			LanguageTraits = traits;
		}
		
		public BooBasedLanguageTraits LanguageTraits { get; private set; }
		
		public ReplacementCollector Collector { get; set; }
		
		public Resolver Resolver { get; private set; }
		
		internal CompileUnit CompileUnit { get; set; }
	}
}
