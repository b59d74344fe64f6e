/*
 * Removes invocation arguments that may have side effects without dropping their evaluation. Each
 * argument's text is moved to the start of the enclosing statement's expression, prefixed with an
 * assignment to a generated variable and followed by a statement separator. The base class calls
 * ProcessInvocation once per matched call and then RemoveArgumentKeepingPossibleSideEffects once
 * per removal index. The three fields remember runs of consecutive removals, so the closing
 * parenthesis can be rebuilt when the last argument goes. Every change is only queued in
 * UpdateCollector; none is applied here.
 */
using System;
using System.Collections.Generic;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Util;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
	class MethodSignatureChanger : MethodSignatureChangerBase
	{
		/// <summary>
		/// The argument just before the current run of consecutive removals. It stays null while
		/// every removal so far has continued a run that started at index 0.
		/// </summary>
		Expression lastArgNotRemoved;
		/// <summary>
		/// The first removed argument after lastArgNotRemoved. It is only read when
		/// lastArgNotRemoved is non-null, and both are always set together.
		/// </summary>
		Expression argFollowingLastArgNotRemoved;

		/// <summary>
		/// -1 means nothing has been removed yet, so removing index 0 counts as continuing a run.
		/// </summary>
		int lastRemovedIndex = -1;

		public MethodSignatureChanger(BooUpdateContext context)
			: base(context)
		{
			LanguageTraits = new BooBasedLanguageTraits();
		}

		protected override void ProcessInvocation(MethodInvocationExpression invocation, string methodName, IEnumerable<int> removals)
		{
			// The run tracking is per invocation, so it is cleared before the base class starts
			// removing this call's arguments.
			lastRemovedIndex = -1;
			lastArgNotRemoved = null;
			base.ProcessInvocation(invocation, methodName, removals);
		}

		protected override void RemoveArgumentKeepingPossibleSideEffects(int argIndex, string methodName)
		{
			Expression argument = Argument(argIndex);
			Expression nextArgument = NextArgument(argIndex);

			// This must run before lastRemovedIndex is updated, because it compares argIndex with
			// the previous removal.
			TrackLastNotRemovedArgument(argIndex);

			Node argRootExp = argument.FindExpressionRoot();
			LexicalInfo stmntStart = MethodSignatureChangerBase.FindExpressionStart(argument.FindRootStatement());
			SourcePosition expStmtStartPos = stmntStart.SourcePosition();
			// The moved text runs from the argument's expression root to one column before the
			// next argument's start, so it includes the separator. For the last argument it runs
			// to the end of the parent node.
			var finalMoveRange = new SourceRange(argRootExp.SourcePosition(),
				nextArgument != null
				? MethodSignatureChangerBase.FindExpressionStart(nextArgument).OffsetedBy(0, -1).SourcePosition()
				: argument.ParentNode.EndSourceLocation.SourcePosition());

			// move variable to statement start and initialize it
			MoveArgumentToInvocationExpressionStart(finalMoveRange, expStmtStartPos);

			// This reads lastRemovedIndex from the previous removal, so it must come before the
			// update on the last line.
			FixParenthesesAsNeeded(argIndex);

			// The text from just after the argument to the end of the moved range becomes a
			// statement separator, so the moved text is a statement of its own.
			ReplaceArgSeparatorWithStatementSeparator(argument, finalMoveRange, stmntStart);

			AddVariableDeclarationToHoldArgumentExpression(argument, methodName, argRootExp);
			lastRemovedIndex = argIndex;
		}

		void AddVariableDeclarationToHoldArgumentExpression(Expression argument, string methodName, Node argRootExp)
		{
			string varName = UniqueNameProvider.Instance.MakeName(methodName, argument.LexicalInfo.Line, argument.LexicalInfo.Column);
			// Inserting "name = " at the root position turns the moved expression into an
			// assignment, which keeps its evaluation.
			UpdateCollector.Insert(argRootExp.SourcePosition(), varName + " = ", argument.LexicalInfo, null);
		}

		void MoveArgumentToInvocationExpressionStart(SourceRange finalMoveRange, SourcePosition invExpStart)
		{
			LexicalInfo invocationExpStart = MethodSignatureChangerBase.FindExpressionStart(Invocation);
			UpdateCollector.Move(finalMoveRange, invExpStart, invocationExpStart, null);
		}

		void TrackLastNotRemovedArgument(int argIndex)
		{
			// A removal that continues the current run keeps the earlier record, so the run's
			// start is not lost.
			if (argIndex == lastRemovedIndex + 1)
				return;

			lastArgNotRemoved = PreviousArgument(argIndex);
			argFollowingLastArgNotRemoved = Argument(argIndex);
		}

		void ReplaceArgSeparatorWithStatementSeparator(Expression argument, SourceRange finalMoveRange, LexicalInfo expressionStatementStart)
		{
			var argSeparatorToStmntSeparatorRange = new SourceRange(argument.EndSourceLocation.OffsetedBy(0, 1).SourcePosition(), finalMoveRange.End);
			UpdateCollector.Replace(argSeparatorToStmntSeparatorRange, LanguageTraits.StatementSeparator, argument.LexicalInfo, expressionStatementStart);
		}

		void FixParenthesesAsNeeded(int argIndex)
		{
			// Only removing the last argument touches the closing parenthesis.
			if (!IsLastArg(argIndex))
				return;

			// No argument survives, either because the only argument is removed or because every
			// removal ran on from index 0, so an empty range at the invocation position is
			// replaced with "()".
			if (IsFirstArg(argIndex) || lastArgNotRemoved == null)
			{
				SourcePosition openParens = Invocation.LexicalInfo.SourcePosition();
				var paddingRange = new SourceRange(openParens, openParens);
				UpdateCollector.Replace(paddingRange, "()", Invocation.LexicalInfo, null);
				return;
			}

			Expression argument = Argument(argIndex);
			Expression previousArgument = PreviousArgument(argIndex);

			SourceLocation argsStart = previousArgument.EndSourceLocation.OffsetedBy(0, 1);
			LexicalInfo argsEnd = argument.FindExpressionRoot().LexicalInfo.OffsetedBy(0, -1); // parens already exist

			// For foo(a, b, c) with removals 1 and 2: at index 2 lastRemovedIndex is 1,
			// lastArgNotRemoved is a and argFollowingLastArgNotRemoved is b. The text from just
			// after a to just before b becomes ")", which drops the separators of the whole run.
			if (lastRemovedIndex + 1 == argIndex)
			{
				argsStart = lastArgNotRemoved.EndSourceLocation.OffsetedBy(0, 1);
				argsEnd = argFollowingLastArgNotRemoved.FindExpressionRoot().LexicalInfo.OffsetedBy(0, -1);
			}

			UpdateCollector.Replace(new SourceRange(argsStart.SourcePosition(), argsEnd.SourcePosition()), ")", argsEnd, null);
		}

		bool IsLastArg(int argIndex)
		{
			return Invocation.Arguments.Count == argIndex + 1;
		}

		bool IsFirstArg(int argIndex)
		{
			return argIndex == 0;
		}
	}
}
