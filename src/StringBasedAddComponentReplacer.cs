/*
 * Rewrites single-argument calls whose bound external target matches an entry in
 * Configuration.StringBasedMethodsToReplace. Children are visited first, then ConfigFor finds the
 * entry. If an earlier step annotated the call with the type its string literal resolved to, the
 * target through the end of the call becomes the generic form Method[of Type](). Otherwise edits
 * are queued so the call goes through the runtime helper class, with the receiver moved into the
 * argument list. All edits are recorded in UpdateCollector. An entry with ForceUpdateRound asks
 * for another pass.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
    public class StringBasedAddComponentReplacer : ReplacingAstVisitor
    {
        public StringBasedAddComponentReplacer(BooUpdateContext context)
        	: base(context)
        {
        }

        public override void OnMethodInvocationExpression(MethodInvocationExpression node)
        {
            base.OnMethodInvocationExpression(node);

            var config = ConfigFor(node);
            if (config == null || node.Arguments.Count() != 1)
                return;

        	// Set before choosing a path, so a forced extra round applies to resolved and
        	// unresolved calls alike.
        	RequiresMorePasses |= config.ForceUpdateRound;
            if (UpdateResolvedComponentType(node, config))
                return;

            UpdateUnresolvedComponentType(node);
        }

        /// <summary>
        /// For a written receiver, the helper name goes where the receiver starts, and the receiver
        /// text is moved in front of the argument. For example, go.Comp("X") becomes roughly
        /// Helper.Comp(go, "&lt;info&gt;", "X"). With no receiver, Comp("X") becomes
        /// Helper.Comp(self, "&lt;info&gt;", "X").
        /// </summary>
        void UpdateUnresolvedComponentType(MethodInvocationExpression node)
        {
            var arg = node.Arguments.Single();
            MemberReferenceExpression mrExp = node.Target as MemberReferenceExpression; 
            var potentialCtor = mrExp != null ? mrExp.Target : node.Target;

            var extractor = new RootReferenceExtractor();
            node.Target.Accept(extractor);
            var root = extractor.Root;

            // In UnityScript mode, a constructor call as receiver lifts the root to its parent, so
            // the prefix and the moved range cover the whole construction.
            if (BooUpdater.UpdatingUnityScript && potentialCtor.IsCtorInvocation())
            {
                root = root.ParentNode;
            }

            // Set when no receiver is written: the target is a plain name, or the self that binding
            // put at the name. In that case "." is appended to the helper name and the receiver
            // argument becomes this/self instead of moved text.
            bool receiverIsImplicit = (potentialCtor.NodeType == NodeType.ReferenceExpression || potentialCtor.NodeType == NodeType.SelfLiteralExpression) && potentialCtor == root && potentialCtor.LexicalInfo == node.Target.LexicalInfo;

            UpdateCollector.Insert(root.SourcePosition(), ScriptUpdatingConstants.RuntimeHelperClass.FullName + (receiverIsImplicit ? "." : ""), root.LexicalInfo);

            if (receiverIsImplicit)
            {
                UpdateCollector.Insert(arg.FindExpressionRoot().SourcePosition(), BooUpdater.UpdatingUnityScript ? "this" : "self", arg.LexicalInfo);
            }
            else
            {
                // The length is a column difference, so the moved text must sit on one line. For
                // example, a root at column 5 and a receiver ending at column 7 moves 2
                // characters.
                var length = potentialCtor.EndSourceLocation.Column - root.LexicalInfo.Column;
                UpdateCollector.Move(root.LexicalInfo.SourceRangeWithLength(length), arg.FindExpressionRoot().SourcePosition(), arg.LexicalInfo);
            }

            // Ends with ", " so the original string argument follows as the last argument.
            UpdateCollector.Insert(arg.FindExpressionRoot().SourcePosition(), ", \"" + root.LexicalInfo + "\", ", arg.LexicalInfo);
        }

        /// <summary>
        /// Only applies when the call carries the resolved-type annotation. The range runs from the
        /// target's start to the call's end, so the string argument is dropped. For example,
        /// Comp("Foo") becomes Comp[of Foo]().
        /// </summary>
        bool UpdateResolvedComponentType(MethodInvocationExpression node, StringBasedMethodReplacerConfig config)
        {
            if (!node.ContainsAnnotation(ResolvedTypeNameLiteralAnnotation.Key))
                return false;

            var resolution = (ResolvedTypeNameLiteralAnnotation) node[ResolvedTypeNameLiteralAnnotation.Key];
            var resName = MinimalTypeNameFor(resolution.Entity);
            var methodName = config.Source.MemberName;
            var length = node.EndSourceLocation.Column - node.Target.LexicalInfo.Column;

            UpdateCollector.Replace(node.Target.LexicalInfo.SourceRangeWithLength(length), GenericMethodSyntaxFor (methodName, resName) + "()", node.Target.LexicalInfo);
            return true;
        }

        /// <summary>
        /// Writes the bare simple name unless its namespace is not imported or a user class with
        /// the same name makes it ambiguous.
        /// </summary>
        string MinimalTypeNameFor(IEntity entity)
        {
            return entity.Name.QualifyAsRequired(entity.FullName, Imports, Context.CompileUnit);
        }

        /// <summary>
        /// Both branches match on the bound external entity. Any other target kind, or a target
        /// without an external entity, gives null. SingleOrDefault throws if two entries match.
        /// </summary>
        StringBasedMethodReplacerConfig ConfigFor(MethodInvocationExpression node)
        {
            MemberReferenceExpression mrExp = node.Target as MemberReferenceExpression;
            if (mrExp != null)
            {
                var target = mrExp.Entity as IExternalEntity;
                if (target == null)
                    return null;

                var candidateEntity = target.AsReferenceSpec();

                return Configuration.StringBasedMethodsToReplace.SingleOrDefault (c => c.Source.Matches (candidateEntity));
            }
            else
            {
                var refExp = node.Target as ReferenceExpression;
                if (refExp == null)
                    return null;

                var target = refExp.Entity as IExternalEntity;
                if (target == null)
                    return null;

                var candidateEntity = target.AsReferenceSpec();
                return Configuration.StringBasedMethodsToReplace.SingleOrDefault (c => c.Source.Matches (candidateEntity));
            }
        }
        

        /// <summary>
        /// Builds Boo generic method syntax; it is virtual so a subclass can emit another form.
        /// </summary>
        protected virtual string GenericMethodSyntaxFor(string methodName, string typeName)
        {
            return methodName + "[of " + typeName + "]";
        }
    }
}
