// Stand-in for the Boo compiler: AST visitors and the Boo code printer.
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using Boo.Lang.Compiler.Ast.Visitors;

namespace Boo.Lang.Compiler.Ast
{
	public interface IAstVisitor
	{
		void OnCompileUnit(CompileUnit node);
		void OnModule(Module node);
		void OnImport(Import node);
		void OnNamespaceDeclaration(NamespaceDeclaration node);
		void OnClassDefinition(ClassDefinition node);
		void OnField(Field node);
		void OnProperty(Property node);
		void OnMethod(Method node);
		void OnParameterDeclaration(ParameterDeclaration node);
		void OnLocal(Local node);
		void OnDeclaration(Declaration node);
		void OnBlock(Block node);
		void OnExpressionStatement(ExpressionStatement node);
		void OnReturnStatement(ReturnStatement node);
		void OnYieldStatement(YieldStatement node);
		void OnIfStatement(IfStatement node);
		void OnForStatement(ForStatement node);
		void OnDeclarationStatement(DeclarationStatement node);
		void OnReferenceExpression(ReferenceExpression node);
		void OnMemberReferenceExpression(MemberReferenceExpression node);
		void OnGenericReferenceExpression(GenericReferenceExpression node);
		void OnMethodInvocationExpression(MethodInvocationExpression node);
		void OnSlicingExpression(SlicingExpression node);
		void OnBinaryExpression(BinaryExpression node);
		void OnCastExpression(CastExpression node);
		void OnTryCastExpression(TryCastExpression node);
		void OnTypeofExpression(TypeofExpression node);
		void OnSelfLiteralExpression(SelfLiteralExpression node);
		void OnStringLiteralExpression(StringLiteralExpression node);
		void OnIntegerLiteralExpression(IntegerLiteralExpression node);
		void OnDoubleLiteralExpression(DoubleLiteralExpression node);
		void OnBoolLiteralExpression(BoolLiteralExpression node);
		void OnNullLiteralExpression(NullLiteralExpression node);
		void OnCharLiteralExpression(CharLiteralExpression node);
		void OnTimeSpanLiteralExpression(TimeSpanLiteralExpression node);
		void OnRELiteralExpression(RELiteralExpression node);
		void OnListLiteralExpression(ListLiteralExpression node);
		void OnArrayLiteralExpression(ArrayLiteralExpression node);
		void OnHashLiteralExpression(HashLiteralExpression node);
		void OnSimpleTypeReference(SimpleTypeReference node);
		void OnArrayTypeReference(ArrayTypeReference node);
		void OnGenericTypeReference(GenericTypeReference node);
		void OnCallableTypeReference(CallableTypeReference node);
	}

	// Visits children in Boo's order (module: members, then imports); an override that skips base stops the descent.
	public class FastDepthFirstVisitor : IAstVisitor
	{
		public void Visit(Node node)
		{
			node?.Accept(this);
		}

		protected void Visit<T>(NodeCollection<T> nodes) where T : Node
		{
			for (var i = 0; i < nodes.Count; i++)
				nodes[i]?.Accept(this);
		}

		public virtual void OnCompileUnit(CompileUnit node) => Visit(node.Modules);

		public virtual void OnModule(Module node)
		{
			Visit(node.Members);
			Visit(node.Imports);
		}

		public virtual void OnImport(Import node) { }
		public virtual void OnNamespaceDeclaration(NamespaceDeclaration node) { }

		public virtual void OnClassDefinition(ClassDefinition node)
		{
			Visit(node.Members);
			Visit(node.BaseTypes);
		}

		public virtual void OnField(Field node)
		{
			Visit(node.Type);
			Visit(node.Initializer);
		}

		/// <summary>
		/// Only the property's type is visited, so its getter and setter bodies are never reached;
		/// Boo's visitor also descends into the accessors and parameters.
		/// </summary>
		public virtual void OnProperty(Property node) => Visit(node.Type);

		public virtual void OnMethod(Method node)
		{
			Visit(node.Parameters);
			Visit(node.ReturnType);
			Visit(node.Body);
			Visit(node.Locals);
		}

		public virtual void OnParameterDeclaration(ParameterDeclaration node) => Visit(node.Type);
		public virtual void OnLocal(Local node) { }
		public virtual void OnDeclaration(Declaration node) => Visit(node.Type);
		public virtual void OnBlock(Block node) => Visit(node.Statements);
		public virtual void OnExpressionStatement(ExpressionStatement node) => Visit(node.Expression);
		public virtual void OnReturnStatement(ReturnStatement node) => Visit(node.Expression);
		public virtual void OnYieldStatement(YieldStatement node) => Visit(node.Expression);

		public virtual void OnIfStatement(IfStatement node)
		{
			Visit(node.Condition);
			Visit(node.TrueBlock);
			Visit(node.FalseBlock);
		}

		public virtual void OnForStatement(ForStatement node)
		{
			Visit(node.Declarations);
			Visit(node.Iterator);
			Visit(node.Block);
		}

		public virtual void OnDeclarationStatement(DeclarationStatement node)
		{
			Visit(node.Declaration);
			Visit(node.Initializer);
		}

		public virtual void OnReferenceExpression(ReferenceExpression node) { }
		public virtual void OnMemberReferenceExpression(MemberReferenceExpression node) => Visit(node.Target);

		public virtual void OnGenericReferenceExpression(GenericReferenceExpression node)
		{
			Visit(node.Target);
			Visit(node.GenericArguments);
		}

		public virtual void OnMethodInvocationExpression(MethodInvocationExpression node)
		{
			Visit(node.Target);
			Visit(node.Arguments);
		}

		public virtual void OnSlicingExpression(SlicingExpression node)
		{
			Visit(node.Target);
			Visit(node.Index);
		}

		public virtual void OnBinaryExpression(BinaryExpression node)
		{
			Visit(node.Left);
			Visit(node.Right);
		}

		public virtual void OnCastExpression(CastExpression node)
		{
			Visit(node.Target);
			Visit(node.Type);
		}

		public virtual void OnTryCastExpression(TryCastExpression node)
		{
			Visit(node.Target);
			Visit(node.Type);
		}

		public virtual void OnTypeofExpression(TypeofExpression node) => Visit(node.Type);
		public virtual void OnSelfLiteralExpression(SelfLiteralExpression node) { }
		public virtual void OnStringLiteralExpression(StringLiteralExpression node) { }
		public virtual void OnIntegerLiteralExpression(IntegerLiteralExpression node) { }
		public virtual void OnDoubleLiteralExpression(DoubleLiteralExpression node) { }
		public virtual void OnBoolLiteralExpression(BoolLiteralExpression node) { }
		public virtual void OnNullLiteralExpression(NullLiteralExpression node) { }
		public virtual void OnCharLiteralExpression(CharLiteralExpression node) { }
		public virtual void OnTimeSpanLiteralExpression(TimeSpanLiteralExpression node) { }
		public virtual void OnRELiteralExpression(RELiteralExpression node) { }
		public virtual void OnListLiteralExpression(ListLiteralExpression node) => Visit(node.Items);
		public virtual void OnArrayLiteralExpression(ArrayLiteralExpression node) => Visit(node.Items);
		/// <summary>
		/// Hash literal entries are not visited in this stub, unlike Boo's visitor, which walks
		/// each key and value pair.
		/// </summary>
		public virtual void OnHashLiteralExpression(HashLiteralExpression node) { }
		public virtual void OnSimpleTypeReference(SimpleTypeReference node) { }
		public virtual void OnArrayTypeReference(ArrayTypeReference node) => Visit(node.ElementType);
		public virtual void OnGenericTypeReference(GenericTypeReference node) => Visit(node.GenericArguments);
		/// <summary>
		/// Callable type references end the walk here; Boo's visitor goes on into their parameters
		/// and return type.
		/// </summary>
		public virtual void OnCallableTypeReference(CallableTypeReference node) { }
	}

	// The same walk, with Enter/Leave hooks around modules, classes and methods.
	public class DepthFirstVisitor : FastDepthFirstVisitor
	{
		public virtual bool EnterModule(Module node) => true;
		public virtual void LeaveModule(Module node) { }
		public virtual bool EnterClassDefinition(ClassDefinition node) => true;
		public virtual void LeaveClassDefinition(ClassDefinition node) { }
		public virtual bool EnterMethod(Method node) => true;
		public virtual void LeaveMethod(Method node) { }

		public override void OnModule(Module node)
		{
			if (!EnterModule(node))
				return;
			base.OnModule(node);
			LeaveModule(node);
		}

		public override void OnClassDefinition(ClassDefinition node)
		{
			if (!EnterClassDefinition(node))
				return;
			base.OnClassDefinition(node);
			LeaveClassDefinition(node);
		}

		public override void OnMethod(Method node)
		{
			if (!EnterMethod(node))
				return;
			base.OnMethod(node);
			LeaveMethod(node);
		}
	}
}

namespace Boo.Lang.Compiler.Ast.Visitors
{
	// Prints nodes as Boo code.
	public static class BooPrinter
	{
		static readonly string[] Operators = { "=", "+", "-", "*", "/", "==", "!=", "<", ">", "<=", ">=", "and", "or" };

		static string Join<T>(IEnumerable<T> nodes, string separator = ", ") where T : Node => string.Join(separator, nodes.Select(Print));

		/// <summary>
		/// Only backslashes and single quotes are escaped, so a newline or tab in the value is
		/// written raw. Boo's printer writes such characters as escape sequences.
		/// </summary>
		static string Quote(string value) => "'" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'") + "'";

		static string As(Node type) => type != null ? " as " + Print(type) : string.Empty;

		static string Indent(Block block) => "\n\t" + Print(block).Replace("\n", "\n\t");

		public static string Print(Node node)
		{
			switch (node)
			{
				case null: return string.Empty;
				case MemberReferenceExpression e: return Print(e.Target) + "." + e.Name;
				case ReferenceExpression e: return e.Name;
				case GenericReferenceExpression e: return Print(e.Target) + "[of " + Join(e.GenericArguments) + "]";
				case MethodInvocationExpression e: return Print(e.Target) + "(" + Join(e.Arguments) + ")";
				case SlicingExpression e: return Print(e.Target) + "[" + Print(e.Index) + "]";
				case BinaryExpression e: return Print(e.Left) + " " + Operators[(int)e.Operator] + " " + Print(e.Right);
				case CastExpression e: return "cast(" + Print(e.Type) + ", " + Print(e.Target) + ")";
				case TryCastExpression e: return Print(e.Target) + As(e.Type);
				case TypeofExpression e: return "typeof(" + Print(e.Type) + ")";
				case SelfLiteralExpression _: return "self";
				case StringLiteralExpression e: return Quote(e.Value);
				case BoolLiteralExpression e: return e.Value ? "true" : "false";
				case NullLiteralExpression _: return "null";
				case ListLiteralExpression e: return "[" + Join(e.Items) + "]";
				case LiteralExpression e: return System.Convert.ToString(e.ValueObject, CultureInfo.InvariantCulture);
				case GenericTypeReference t: return t.Name + "[of " + Join(t.GenericArguments) + "]";
				case SimpleTypeReference t: return t.Name;
				case ArrayTypeReference t: return "(" + Print(t.ElementType) + ")";
				case Declaration d: return d.Name + As(d.Type);
				case ParameterDeclaration p: return p.Name + As(p.Type);
				case Local l: return l.Name;
				case Import i: return "import " + i.Namespace;
				case Field f: return f.Name + As(f.Type) + (f.Initializer != null ? " = " + Print(f.Initializer) : string.Empty);
				case Method m: return "def " + m.Name + "(" + Join(m.Parameters) + ")" + As(m.ReturnType) + ":" + Indent(m.Body);
				case Block b: return b.Statements.Count == 0 ? "pass" : Join(b.Statements, "\n");
				case ExpressionStatement s: return Print(s.Expression);
				case ReturnStatement s: return ("return " + Print(s.Expression)).TrimEnd();
				case DeclarationStatement s: return Print(s.Declaration) + (s.Initializer != null ? " = " + Print(s.Initializer) : string.Empty);
				case IfStatement s: return "if " + Print(s.Condition) + ":" + Indent(s.TrueBlock) + (s.FalseBlock != null ? "\nelse:" + Indent(s.FalseBlock) : string.Empty);
				case ForStatement s: return "for " + Join(s.Declarations) + " in " + Print(s.Iterator) + ":" + Indent(s.Block);
				// Node kinds without a case print as their node type name, not as Boo code, while
				// Boo's printer writes source for every node kind.
				default: return node.NodeType.ToString();
			}
		}
	}
}
