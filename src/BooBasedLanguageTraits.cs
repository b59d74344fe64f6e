/*
 * Supplies the default Boo settings that updates are formatted with: keyword and separator
 * strings, an array type-name offset, and hooks for artificial node lengths, statement wrapping
 * and array type names. Every member is virtual, so a subclass can replace any of them, and
 * Instance holds a shared default.
 */
using Boo.Lang.Compiler.Ast;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;

namespace BooUpdater
{
	public class BooBasedLanguageTraits
	{
		internal static BooBasedLanguageTraits Instance = new BooBasedLanguageTraits();
		
		public virtual string NewExpression { get { return "";  } }
		public virtual string EmptyStatement { get { return "pass"; } }
		public virtual string VarDeclaration { get { return ""; } }
		public virtual string VarDeclarationSeparator { get { return "as"; }  }
		public virtual string StatementSeparator { get { return "[@BOO-STATEMENT@]"; } }
		public virtual char ImportSeparator { get { return '\n'; }  }
		
		public virtual int ArrayReferenceTypeNameOffset { get { return -1;  } }
		
		public virtual int ArtificialAstNodeLength (Boo.Lang.Compiler.Ast.Node node)
		{
			return 0;
		}
		
		/// <summary>
		/// Empty by default, so no block wrapping is recorded unless a subclass overrides it.
		/// </summary>
		public virtual void WrapStatementsInBlockIfNeeded (MemberReferenceExpression node, IUpdateCollector<LexicalInfo> updateCollector)
		{
		}
		
		public virtual string ArrayTypeReferenceTypeName (Boo.Lang.Compiler.Ast.ArrayTypeReference arrayReference)
		{
			return arrayReference.ToString();
		}
	}
}
