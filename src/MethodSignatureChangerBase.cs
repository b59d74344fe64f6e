/*
 * Finds calls to methods that the configuration lists under MethodSignatureChanges and removes the
 * configured argument indices. OnMethodInvocationExpression resolves the call target and looks up
 * its single matching config. It then hands the call to ProcessInvocation, which stores it in
 * Invocation, asks the language traits to wrap statements in a block if needed, and handles each
 * removal in turn. Literal, local and builtin arguments are cut out directly; any other argument
 * goes to the subclass's RemoveArgumentKeepingPossibleSideEffects. References to a configured
 * method that are not called are only logged. The argument helpers read Invocation, so they only
 * make sense while a call is being processed.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Util;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
	public abstract class MethodSignatureChangerBase : ReplacingAstVisitor
	{
		protected MethodSignatureChangerBase(BooUpdateContext context) : base(context)
		{
		}

		#region helpers

		/// <summary>
		/// Set by the subclass constructor; WrapStatementsInBlockIfNeeded dereferences it.
		/// </summary>
		internal BooBasedLanguageTraits LanguageTraits { get; set; }
		protected MethodInvocationExpression Invocation { get; private set; }

		protected Expression NextArgument(int index) {
			return Argument(index + 1);
		}

		protected Expression PreviousArgument(int index)
		{
			return Argument(index - 1);
		}

		/// <summary>
		/// ElementAtOrDefault yields null for an index out of range, so PreviousArgument(0) and
		/// NextArgument of the last index return null. Callers use that null to detect the first
		/// and last arguments.
		/// </summary>
		protected Expression Argument(int index)
		{
			return Invocation.Arguments.ElementAtOrDefault(index);
		}

		#endregion

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			// The base visit runs before this node's own check.
			base.OnMemberReferenceExpression(node);

			var invocation = node.ParentNode as MethodInvocationExpression;

			// Only method references that are not called (delegates) are handled here; invocations
			// are processed in OnMethodInvocationExpression.
			if (invocation != null && invocation.Target == node)
				return;

			// When a config is returned the method was resolved, so resolvedMethod is non-null
			// where the log below uses it.
			IMethod resolvedMethod;
			MethodSignatureChangeConfig updateConfig = ConfiguredUpdateFor(node, out resolvedMethod);
			if (updateConfig == null)
				return;

			Log("{0}: delegates to method '{1}' cannot be automatically updated (signature change). Please, fix this manually.", node.LexicalInfo, resolvedMethod.FullMethodName());
		}

		public override void OnMethodInvocationExpression(MethodInvocationExpression node)
		{
			base.OnMethodInvocationExpression(node);

			IMethod resolvedMethod;
			// The target is resolved rather than the invocation node itself.
			MethodSignatureChangeConfig updateConfig = ConfiguredUpdateFor(node.Target, out resolvedMethod);
			if (updateConfig == null)
				return;

			ProcessInvocation(node, resolvedMethod.Name, updateConfig.Removals);
			// OR-ed in, so a later invocation does not drop an earlier one's request for another
			// pass.
			RequiresMorePasses |= updateConfig.ForceUpdateRound;
		}

		private MethodSignatureChangeConfig ConfiguredUpdateFor(Expression node, out IMethod resolvedMethod)
		{
			// ResolveExpression logs a resolution failure and returns null, which leads to no
			// update.
			resolvedMethod = ResolveExpression<IMethod>(node);
			if (resolvedMethod == null)
				return null;

			MemberReferenceSpec candidate = resolvedMethod.AsReferenceSpec();
			// SingleOrDefault throws if two configured changes match the same method.
			return Configuration.MethodSignatureChanges.SingleOrDefault(signatureChange => signatureChange.Source.Matches(candidate));
		}

		protected virtual void ProcessInvocation(MethodInvocationExpression invocation, string methodName,
		                                         IEnumerable<int> removals)
		{
			RemovingAllArgsStartingAt = Utils.StartIndexForSequentialArgumentsRemoval(invocation.Arguments.Count, removals);
			Invocation = invocation;

			// The block wrapping is queued before any argument edits for this call.
			WrapStatementsInBlockIfNeeded(invocation);

			LexicalInfo insertLocation = FindExpressionStart(invocation);
			// Indices are handled in the given order. The subclass treats an index equal to the
			// previous one plus one as continuing a run.
			foreach (int i in removals)
			{
				RemoveArgument(insertLocation, i, methodName);
			}
		}

		protected int RemovingAllArgsStartingAt { get; private set; }

		void WrapStatementsInBlockIfNeeded(MethodInvocationExpression mie)
		{
			// The cast assumes a member reference target such as obj.Method; any other target
			// throws InvalidCastException.
			var memberRef = (MemberReferenceExpression)mie.Target;
			LanguageTraits.WrapStatementsInBlockIfNeeded(memberRef, UpdateCollector);
		}

		private void RemoveArgument(LexicalInfo insertLocation, int argIndexToRemove, string methodName)
		{
			// Literals, locals and builtin functions count as free of side effects, so dropping
			// their text loses nothing.
			if (HasNonSideEffect(Invocation.Arguments[argIndexToRemove]))
			{
				RemoveSideEffectFreeArgument(argIndexToRemove);
				return;
			}

			RemoveArgumentKeepingPossibleSideEffects(argIndexToRemove, methodName);
		}

		protected abstract void RemoveArgumentKeepingPossibleSideEffects(int argIndexToRemove, string methodName);

		private void RemoveSideEffectFreeArgument(int argIndexToRemove)
		{
			Expression argument = Argument(argIndexToRemove);
			Expression nextArgument = NextArgument(argIndexToRemove);
			Expression prevArgument = PreviousArgument(argIndexToRemove);

			// For foo(a, b), removing b starts just after a's end, so ", b" goes. Removing a ends
			// one column before b. A lone argument spans exactly its own text.
			SourcePosition removeStart = prevArgument != null && nextArgument == null ? prevArgument.EndSourceLocation.OffsetedBy(0, 1).SourcePosition() : argument.LexicalInfo.SourcePosition();
			SourcePosition removeEnd = nextArgument == null ? argument.EndSourceLocation.SourcePosition() : nextArgument.LexicalInfo.OffsetedBy(0, -1).SourcePosition();
			var range = new SourceRange(removeStart, removeEnd);
			// remove argument don't care if previous char is separator (last arg problem)
			UpdateCollector.Remove(range, argument.LexicalInfo, null);
		}

		private bool HasNonSideEffect(Expression argument)
		{
			if (argument.IsLiteralExpression())
				return true;

			// An unresolved argument is treated as possibly having side effects.
			if (argument.Entity == null) return false;

			return (argument.Entity.EntityType == EntityType.Local)
			       || (argument.Entity.EntityType == EntityType.BuiltinFunction);
		}

		protected static LexicalInfo FindExpressionStart(Node node)
		{
			return node.FindExpressionRoot().LexicalInfo;
		}

		protected string VariableNameFor(string methodName, Expression argument)
		{
			return UniqueNameProvider.Instance.MakeName(methodName, argument.LexicalInfo.Line, argument.LexicalInfo.Column);
		}
	}
}
