/*
 * Strips a removed member from its receiver and assigns the receiver to a local variable,
 * recording edits through the owning remover's UpdateCollector. The override matching the receiver
 * node's kind works out where the receiver and the member start. None of them calls the base, so a
 * handled node's children are not visited. Receivers that are plain names or types instead have
 * their whole text replaced.
 */
using APIUpdater.Framework.Core.Replacements;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
	internal class MemberReferenceRemoverVisitor : DepthFirstVisitor
	{
		/// <summary>
		/// The single character between a receiver and its member, such as the dot in a.b.
		/// </summary>
		private const int MEMBER_REFERENCE_SEPARATOR_LENGTH = 1;
		private readonly MemberReferenceRemover remover;
		private readonly MemberReferenceExpression toBeRemoved;
		private int memberNameLength;
		private readonly string varName;

		public MemberReferenceRemoverVisitor(MemberReferenceRemover remover, MemberReferenceExpression toBeRemoved, int memberNameLength, string varName)
		{
			this.remover = remover;
			this.toBeRemoved = toBeRemoved;
			this.memberNameLength = memberNameLength;
			this.varName = varName;
		}

		public override void OnMethodInvocationExpression(MethodInvocationExpression node)
		{
			var extractor = new RootReferenceExtractor();
			node.Target.Accept(extractor);
			// The receiver starts at its root reference's column minus the artificial-node length,
			// and the member starts one column before the reference being removed.
			RemoveMemberAndAssignTargetToLocalVar(node.LexicalInfo.AtColumn(extractor.LexicalInfo.Column - remover.LanguageTraits.ArtificialAstNodeLength(node)), node.ParentNode.LexicalInfo.OffsetedBy(0, -MEMBER_REFERENCE_SEPARATOR_LENGTH));
		}

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			// A type receiver, as in static access, is removed together with the member instead of
			// being assigned to a variable.
			if (node.Target.Entity.EntityType == EntityType.Type)
			{
				RemoveReferenceExpressionAsTargetOfRemovedMember(node, node.Target);
				return;
			}
			var targetExpressionStartLocation = node.Target.LexicalInfo;
			var memberStartLocation = node.LexicalInfo.OffsetedBy(0, node.Name.Length);
			RemoveMemberAndAssignTargetToLocalVar(targetExpressionStartLocation, memberStartLocation);

		}

		
		public override void OnReferenceExpression(ReferenceExpression node)
		{
			RemoveReferenceExpressionAsTargetOfRemovedMember(node, node);
		}

		public override void OnSlicingExpression(SlicingExpression node)
		{
			var expressionStart = node.Target.LexicalInfo;
			// The member is placed after the printed length of the slicing expression: four
			// printed characters starting at column 5 give column 9.
			RemoveMemberAndAssignTargetToLocalVar(expressionStart, expressionStart.OffsetedBy(0, node.ToString().Length));
		}

		private void RemoveReferenceExpressionAsTargetOfRemovedMember(ReferenceExpression node, Node rootAnchor)
		{
			var invocation = node.FindParent<MethodInvocationExpression>();
			// Without call arguments the removed text becomes the language's empty statement; with
			// arguments it becomes an empty string.
			var suffix = invocation.Arguments.Count == 0 ? remover.LanguageTraits.EmptyStatement : string.Empty;
			var rootReference = rootAnchor.FindExpressionRoot();
			remover.UpdateCollector.Replace(new SourceRange(rootReference.LexicalInfo.SourcePosition(), new SourcePosition(rootReference.LexicalInfo.Line, node.ParentNode.LexicalInfo.Column + memberNameLength - 1)), suffix, node.LexicalInfo);
		}

		public override void OnTryCastExpression(TryCastExpression node)
		{
			OnCastExpressionInternal(node);
		}

		public override void OnCastExpression(CastExpression node)
		{
			OnCastExpressionInternal(node);
		}

		private void OnCastExpressionInternal(Expression node)
		{
			RemoveMemberAndAssignTargetToLocalVar(node.LexicalInfo, node.ParentNode.LexicalInfo.OffsetedBy(0, -MEMBER_REFERENCE_SEPARATOR_LENGTH));
		}

		private void RemoveMemberAndAssignTargetToLocalVar(Boo.Lang.Compiler.Ast.LexicalInfo targetExpressionStartLocation, Boo.Lang.Compiler.Ast.LexicalInfo memberStartLocation)
		{
			var invocation = toBeRemoved.ParentNode as MethodInvocationExpression;
			// With arguments the member text becomes a statement separator, so the receiver
			// assignment stands apart from the argument assignments; without arguments the member
			// text is simply removed.
			if (invocation != null && invocation.Arguments.Count > 0)
			{
				remover.UpdateCollector.Replace(memberStartLocation.SourceRangeWithLength(memberNameLength), remover.LanguageTraits.StatementSeparator, memberStartLocation, targetExpressionStartLocation);
			}
			else
			{
				remover.UpdateCollector.Remove(memberStartLocation.SourceRangeWithLength(memberNameLength), memberStartLocation);
			}
			var varDeclaration = remover.LanguageTraits.VarDeclaration + varName + " = ";
			remover.UpdateCollector.Insert(targetExpressionStartLocation.SourcePosition(), varDeclaration, targetExpressionStartLocation);
		}
	}
}
