/*
 * Finds the root of an expression chain. Member references, calls and slicing pass on to their
 * target. Names, self, literals, casts, binary expressions and some statements become Root and
 * stop the descent. Example: for a.b.c(), the call goes to a.b.c, then to a.b, then to a, so Root
 * is a. Root stays null until a handled node is reached and is never reset. Each caller shown
 * builds a new extractor per search.
 */
using Boo.Lang.Compiler.Ast;

namespace BooUpdater
{
    class RootReferenceExtractor : FastDepthFirstVisitor
    {
        public Node Root;
        
        /// <summary>
        /// Needs Root to be set first; before any match it dereferences null.
        /// </summary>
        public LexicalInfo LexicalInfo
        {
        	get
        	{
        		return Root.LexicalInfo;
        	}
        }
        
        public override void OnMemberReferenceExpression(MemberReferenceExpression node)
        {
            node.Target.Accept(this);
        }

        public override void OnReferenceExpression(ReferenceExpression node)
        {
            Root = node;
        }

        public override void OnSelfLiteralExpression(SelfLiteralExpression node)
        {
            Root = node;
        }

        public override void OnMethodInvocationExpression(MethodInvocationExpression node)
        {
        	node.Target.Accept(this);
		}

        public override void OnTryCastExpression(TryCastExpression node)
        {
        	Root = node;
        }

        public override void OnCastExpression(CastExpression node)
        {
        	Root = node;
        }

        /// <summary>
        /// The whole expression is stored first as a fallback, then the descent lets a handled node
        /// inside replace it.
        /// </summary>
        public override void OnExpressionStatement(ExpressionStatement node)
        {
        	Root = node.Expression;
            node.Expression.Accept(this);
        }

        public override void OnBinaryExpression(BinaryExpression node)
        {
        	Root = node;
        }

        public override void OnReturnStatement(ReturnStatement node)
        {
            Root = node;
        }

        public override void OnYieldStatement(YieldStatement node)
        {
            Root = node;
        }
        
        public override void OnIfStatement(IfStatement node)
        {
            Root = node;
        }

        public override void OnForStatement(ForStatement node)
        {
            Root = node;
        }
        
        public override void OnStringLiteralExpression(StringLiteralExpression node)
        {
        	Root = node;
        }
        
        public override void OnIntegerLiteralExpression(IntegerLiteralExpression node)
        {
        	Root = node;
        }
        
        public override void OnBoolLiteralExpression(BoolLiteralExpression node)
        {
        	Root = node;
        }
        
        public override void OnNullLiteralExpression(NullLiteralExpression node)
        {
        	Root = node;
        }
        
        public override void OnListLiteralExpression(ListLiteralExpression node)
        {
        	Root = node;
        }

        /// <summary>
        /// Only fills an empty Root, so a type reference never overrides a root set earlier in the
        /// walk.
        /// </summary>
        public override void OnSimpleTypeReference(SimpleTypeReference node)
        {
            if (Root == null)
                Root = node;
        }

        public override void OnSlicingExpression(SlicingExpression node)
        {
            node.Target.Accept(this);
        }
    }
}
