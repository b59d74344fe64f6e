/*
 * Replaces references to types listed in Configuration.TypesToReplace. Type references, member
 * references and names are handled after their children. Each bound node's entity is turned into a
 * TypeReferenceSpec, falling back to a value-type instantiation. A match has its source, from the
 * chain's root to the node's end, replaced by the target type's source-code name, qualified as
 * needed. Locals are handled separately: their range comes from a TokenSourceLocation annotation
 * keyed by the node itself. A matched entry with ForceUpdateRound asks for another pass.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;
using Boo.Lang.Compiler.TypeSystem.Internal;
using Boo.Lang.Compiler.TypeSystem.Reflection;

namespace BooUpdater
{
    internal class TypeReferenceReplacer : ReplacingAstVisitor 
    {
    	public TypeReferenceReplacer(BooUpdateContext context)
    		: base(context)
    	{
    	}
    	
    	
    	public override void OnSimpleTypeReference(SimpleTypeReference node)
    	{
    		base.OnSimpleTypeReference(node);
            ApplyPotentialTypeReferenceReplacements(node);
        }
        
        public override void OnMemberReferenceExpression(MemberReferenceExpression node)
    	{
    		base.OnMemberReferenceExpression(node);
            ApplyPotentialTypeReferenceReplacements(node);
        }

        public override void OnReferenceExpression(ReferenceExpression node)
        {
        	base.OnReferenceExpression(node);
            ApplyPotentialTypeReferenceReplacements(node);
        }

        public override void OnLocal(Local node)
        {
            base.OnLocal(node);

            // The annotation key is the node itself. Without it there is no recorded range for the
            // local's type, so nothing is replaced.
            if (!node.ContainsAnnotation(node))
                return;

            if (node.Entity == null)
                return;

            // The cast assumes any bound local is an InternalLocal.
            var local = (InternalLocal) node.Entity;
            var reference = local.Type.AsReferenceSpec();
            if (reference == null) return;

            // SingleOrDefault throws if two configured entries match the same type.
            var upgradeable = Configuration.TypesToReplace.SingleOrDefault (ttr => ttr.Source.Matches (reference));
            if (upgradeable == null)
                return;

            var sourcePos = (TokenSourceLocation) node[node];
            UpdateCollector.Replace(new APIUpdater.Framework.Core.Replacements.SourceRange(sourcePos.Start.SourcePosition(),
						         sourcePos.End.SourcePosition()),
			     upgradeable.Target.TypeQualifiedName.ILToSourceCodeName ().QualifyAsRequired(upgradeable.Target, Imports, Context.CompileUnit),
			     node.LexicalInfo);
            RequiresMorePasses |= upgradeable.ForceUpdateRound;
        }

        void ApplyPotentialTypeReferenceReplacements(Node node)
    	{
            if (node.Entity == null)
                return;

            if (node.IsInferredElementType ())
                return;

            // When the entity yields no spec, the external value type that ValueTypeInstantiation
            // reports for the node is tried instead.
            var typeSpec = node.Entity.AsReferenceSpec() ?? CheckValueTypeInstantiation(node);
            if (typeSpec == null)
                return;

            var upgradeable = Configuration.TypesToReplace.SingleOrDefault (ttr => ttr.Source.Matches (typeSpec));
            if (upgradeable == null)
                return;

            // The range starts at the chain's root, so a qualified reference such as A.B.Foo is
            // replaced as a whole, not just Foo.
            var extractor = new RootReferenceExtractor ();
            node.Accept (extractor);

            UpdateCollector.Replace(new APIUpdater.Framework.Core.Replacements.SourceRange (extractor.LexicalInfo.SourcePosition (), node.EndSourceLocation.SourcePosition ()),
            			 upgradeable.Target.TypeQualifiedName.ILToSourceCodeName ().QualifyAsRequired(upgradeable.Target, Imports, Context.CompileUnit),
            			 node.LexicalInfo);
            RequiresMorePasses |= upgradeable.ForceUpdateRound;
        }

        /// <summary>
        /// Returns null when the node is not a value-type instantiation.
        /// </summary>
        static TypeReferenceSpec CheckValueTypeInstantiation (Node node) {
            ExternalType valueType = node.ValueTypeInstantiation ();

            if (valueType == null)
                return null;

            return valueType.AsReferenceSpec();
        }
        
	}
}
