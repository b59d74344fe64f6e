/*
 * Swaps a call's receiver with its first argument and renames the method, using entries from the
 * MethodRetargets list. It reuses MemberReferenceReplacer's traversal, so this rewrite runs only
 * when the base class's simple-rename checks fail.
 */
using BooUpdater;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;
using System.Linq;
using System.Runtime.CompilerServices;
using Boo.Lang.Compiler.Ast;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;

namespace BooUpdater
{
	internal class MethodRetargeter : MemberReferenceReplacer
	{
		public MethodRetargeter(BooUpdateContext context) : base(context) { }

		protected override MemberReferenceReplacementConfig ConfigFor(MemberReferenceSpec memberReference)
		{
			// SingleOrDefault throws if more than one retarget entry matches.
			return Configuration.MethodRetargets.SingleOrDefault(candidate => candidate.Source.Matches(memberReference));
		}

		protected override void ApplyReplacement(MemberReferenceExpression node, MemberReferenceReplacementConfig replacement)
		{
			var invocation = node.ParentNode as MethodInvocationExpression;
			if(invocation == null)
			{
				LoggingService.LogInvalidExpressionInMethodRetargeting(Context.Listener, node.ParentNode.ToString(), node.LexicalInfo.ToString(), replacement.ToString());
			}
			else
			{
				var rootExtractor = new RootReferenceExtractor();
				node.Target.Accept(rootExtractor);
				var root = rootExtractor.Root;
				// Requires at least one argument; ElementAt throws otherwise.
				var target = invocation.Arguments.ElementAt(0);
				target.Accept(rootExtractor);
				var newRoot = rootExtractor.Root;
				// The two moves exchange the receiver text and the first argument's text, and the
				// member is then renamed, so a.M(b) becomes b.N(a).
				UpdateCollector.Move(root.LexicalInfo.SourceRangeWithLength(node.LexicalInfo.Column-root.LexicalInfo.Column-2),newRoot.SourcePosition(), root.LexicalInfo);
				UpdateCollector.Move(newRoot.LexicalInfo.SourceRangeWithLength(target.EndSourceLocation.Column-newRoot.LexicalInfo.Column),root.SourcePosition(), newRoot.LexicalInfo);
				UpdateCollector.Replace(node.SourceRange(), replacement.Target.MemberName, newRoot.LexicalInfo);
			}
		}
	}
}
