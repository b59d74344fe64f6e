/*
 * Finds member references that bind to external properties listed in PropertiesToReplace. It
 * rewrites the property name as a generic GetComponent call for the configured type, qualified
 * against the file's imports, and requests another pass.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
    public class DepricatedComponentPropertyGetterReplacer : ReplacingAstVisitor
    {
        public DepricatedComponentPropertyGetterReplacer(BooUpdateContext context)
            : base(context)
        {
        }

        public override void OnMemberReferenceExpression(MemberReferenceExpression node)
        {
            base.OnMemberReferenceExpression(node);

            var entity = this.ResolveExpression<ExternalProperty>(node);

            if (entity == null) return;

            var propertyReference = entity.AsReferenceSpec();
            // More than one matching configuration makes SingleOrDefault throw.
            var config = Configuration.PropertiesToReplace.SingleOrDefault(p => p.Source.Matches(propertyReference));

            if (config == null) return;

            // The replaced range covers only the member name, using length minus one.
            var lengthToReplace = node.Name.Length;
            UpdateCollector.Replace(
                node.LexicalInfo.SourceRangeWithLength(lengthToReplace - 1),
                ReplacementMethodCallFor(config.PropertyType, node.ExpressionType),
                node.LexicalInfo,
                null);

            // The rewritten text only takes effect in the edited source, so another compile and
            // visit is requested.
            RequiresMorePasses = true;
        }

        protected virtual string ReplacementMethodCallFor(string type, IType expressionType)
        {
            var expressionTypeName = expressionType.FullName;

            return ReplacementMethodCallFor(type.QualifyAsRequired(expressionTypeName, Imports, Context.CompileUnit));
        }

        protected virtual string ReplacementMethodCallFor(string type)
        {
            // For example, the type "Rigidbody" yields "GetComponent[of Rigidbody]()".
            return "GetComponent[of " + type + "]()";
        }
    }
}
