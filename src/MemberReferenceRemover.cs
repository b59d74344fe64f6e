/*
 * Removes configured member references from Boo source by recording text edits in UpdateCollector.
 * For an external member matching a removal entry, the call's arguments become local variable
 * assignments, and statements are wrapped in a block if the language traits require it.
 * MemberReferenceRemoverVisitor then strips the member and assigns the receiver to a local of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.Ast.Visitors;
using Boo.Lang.Compiler.TypeSystem;
using APIUpdater.Framework.Util;
using APIUpdater.Framework.Core;
using Boo.Lang.Compiler;
using APIUpdater.Framework.Core.Replacements;

namespace BooUpdater
{
	public class MemberReferenceRemover : ReplacingAstVisitor
	{
		public MemberReferenceRemover(BooUpdateContext context)
			: base(context)
		{
			LanguageTraits = new BooBasedLanguageTraits();
		}

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			base.OnMemberReferenceExpression(node);
			var externalEntity = node.Entity as IExternalEntity;
			if (externalEntity == null)
				return;
			var resolved = externalEntity.AsReferenceSpec();
			// SingleOrDefault throws if more than one removal entry matches the same member.
			var removeConfig = Configuration.MemberReferencesToRemove.SingleOrDefault(candidate => candidate.Source.Matches(resolved));
			if (removeConfig == null || node.ParentNode.ContainsAnnotation(BooUpdaterAnnotations.SourceLocationFixFailure))
				return;

			ExpandArgumentsAsNeeded(node);
			LanguageTraits.WrapStatementsInBlockIfNeeded(node, UpdateCollector);
			// Requires the member to be the target of an invocation; InvocationLocationFor casts
			// the parent and throws otherwise.
			var invocationLocation = InvocationLocationFor(node);
			var varName = UniqueNameProvider.Instance.MakeName(node.Name, node.LexicalInfo.Line, node.LexicalInfo.Column);
			// The visitor's member length is the invocation column minus this node's column plus
			// one: an invocation at column 12 and a member at column 8 give 5.
			node.Target.Accept(new MemberReferenceRemoverVisitor(this, node, invocationLocation.Column - node.LexicalInfo.Column + 1, varName));
			// OR-ed in, so a later removal does not drop an earlier one's request for another round.
			RequiresMorePasses |= removeConfig.ForceUpdateRound;
		}

		private SourceLocation InvocationLocationFor(MemberReferenceExpression node)
		{
			var invocationExpression = (MethodInvocationExpression)node.ParentNode;
			return invocationExpression.LexicalInfo;
		}

		/// <summary>
		/// The first argument gets a variable declaration inserted before its expression root. Each
		/// later argument gets a statement separator and a declaration inserted just past the
		/// previous argument's end, so every argument becomes its own assignment.
		/// </summary>
		private void ExpandArgumentsAsNeeded(MemberReferenceExpression node)
		{
			var invocation = node.ParentNode as MethodInvocationExpression;
			if(invocation == null)
				return;
			var endLocationOfInvocation = new SourcePosition(invocation.EndSourceLocation.Line, invocation.EndSourceLocation.Column);
			UpdateCollector.Remove(new SourceRange(endLocationOfInvocation, endLocationOfInvocation), node.LexicalInfo);
			var firstArgument = invocation.Arguments.FirstOrDefault();
			if (firstArgument == null)
				return;
			var varName = UniqueNameProvider.Instance.MakeName(node.Name, firstArgument.LexicalInfo.Line, firstArgument.LexicalInfo.Column);
			UpdateCollector.Insert(firstArgument.FindExpressionRoot().SourcePosition(), LanguageTraits.VarDeclaration + varName + " = ", node.LexicalInfo);
			var previousStatementStart = ExpressionStatementStartFor(node);
			foreach (var argument in invocation.Arguments.Skip(1))
			{
				varName = UniqueNameProvider.Instance.MakeName(node.Name, argument.LexicalInfo.Line, argument.LexicalInfo.Column);
				var insertPoint = new SourcePosition(firstArgument.EndSourceLocation.Line, firstArgument.EndSourceLocation.Column + 1);
				UpdateCollector.Replace(new SourceRange(insertPoint, insertPoint), LanguageTraits.StatementSeparator + LanguageTraits.VarDeclaration + varName + " = ", argument.LexicalInfo, previousStatementStart);
				firstArgument = argument;
			}
		}

		/// <summary>
		/// When the receiver is itself a call, its statement starts at the call target's column
		/// minus the artificial-node length the language traits report; otherwise it starts at the
		/// receiver's expression root.
		/// </summary>
		private LexicalInfo ExpressionStatementStartFor(MemberReferenceExpression node)
		{
			var invocation = node.Target as MethodInvocationExpression;
			return invocation == null ? node.Target.FindExpressionRoot().LexicalInfo : invocation.LexicalInfo.AtColumn(invocation.Target.LexicalInfo.Column - LanguageTraits.ArtificialAstNodeLength(invocation));
		}

		/// <summary>
		/// Strips one trailing separator: "x = 1;" with ";" gives "x = 1" because the last index 5
		/// plus 1 equals the length 6, while "a;b" throws because 1 plus 1 is not 3.
		/// </summary>
		public virtual string RemoveExtraStatementSeparator(string contents, string statementSeparator)
		{
			var start = contents.LastIndexOf(statementSeparator);
			if (start == -1 || start + statementSeparator.Length != contents.Length)
				throw new Exception(string.Format("Statement separator not found in '{0}'.", contents));
			return contents.Substring(0, start);
		}

		internal BooBasedLanguageTraits LanguageTraits { get; set; }
	}
}
