/*
 * Walks a Boo syntax tree and logs a warning through the context's listener for each name, member
 * reference or call target that binding left without an entity. Each handler returns at once when
 * the node has an entity. Otherwise it visits the node's children before logging, so failures
 * nested inside an expression are reported before the expression itself. Before logging, the
 * expression's entity is checked for an obsolete-as-error marker carrying the "(UnityUpgradable)"
 * text, and a failure is skipped when that check returns true.
 */
using System.Linq;
using System.Reflection;
using APIUpdater.Framework.Log;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
    class ResolutionFailureLogger : FastDepthFirstVisitor
    {
        readonly BooUpdateContext context;

        public ResolutionFailureLogger(BooUpdateContext context)
        {
            this.context = context;
        }

        public override void OnReferenceExpression(ReferenceExpression node)
        {
            if (node.Entity != null)
                return;

            base.OnReferenceExpression(node);

            LogIfNotObsolete(node);
        }

        /// <summary>
        /// The binding that matters is on the target, so that is what is tested and logged; the
        /// base call visits the target and the arguments before the log line.
        /// </summary>
        public override void OnMethodInvocationExpression(MethodInvocationExpression node)
        {
            if (node.Target.Entity != null)
                return;

            base.OnMethodInvocationExpression(node);

            LogIfNotObsolete(node.Target);
        }

        public override void OnMemberReferenceExpression(MemberReferenceExpression node)
        {
            if (node.Entity != null)
                return;

            base.OnMemberReferenceExpression(node);

            LogIfNotObsolete(node);
        }

        void LogIfNotObsolete(Expression exp)
        {
            if (IsMarkedAsObsolete(exp))
                return;

            context.Listener.Log(LogLevel.Warning, "Failed to resolve '{0}' expression : {1}. This may cause expected updates to not be applied.", exp, exp.SourceCodeInformation());
        }

        /// <summary>
        /// A member is looked up from an external type (its runtime type) first, then from any
        /// external entity's MemberInfo. The result is true only for an ObsoleteAttribute with
        /// IsError set whose message contains the marker text. With no member found, the result is
        /// false.
        /// </summary>
        bool IsMarkedAsObsolete(Expression exp)
        {
            MemberInfo member = MemberInfoForExternalType(exp.Entity) ?? MemberInfoForExternalEntity(exp.Entity);
            if (member == null)
                return false;

            // Passing false reads only attributes declared on the member itself, not inherited
            // ones.
            var obsoleteAttr = (System.ObsoleteAttribute)member.GetCustomAttributes (typeof(System.ObsoleteAttribute), false).SingleOrDefault();

            return obsoleteAttr != null && obsoleteAttr.IsError && obsoleteAttr.Message.Contains ("(UnityUpgradable)");
        }

        MemberInfo MemberInfoForExternalEntity(IEntity entity)
        {
            var ie = entity as IExternalEntity;
            return ie != null ? ie.MemberInfo : null;
        }

        /// <summary>
        /// Static because it reads nothing from the instance; a non-external entity gives null.
        /// </summary>
        static MemberInfo MemberInfoForExternalType(IEntity entity)
        {
            var externalType = entity as Boo.Lang.Compiler.TypeSystem.Reflection.ExternalType;

            return externalType != null ? externalType.ActualType : null;
        }
    }
}
