// Stand-in for the Boo compiler: AST nodes, positions and node collections.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Boo.Lang.Compiler.Ast.Visitors;
using Boo.Lang.Compiler.TypeSystem;

namespace Boo.Lang.Compiler.Ast
{
	public class SourceLocation
	{
		public SourceLocation(int line, int column)
		{
			Line = line;
			Column = column;
		}

		public int Line { get; }
		public int Column { get; }
		public bool IsValid => Line > 0 && Column > 0;
		public override string ToString() => "(" + Line + "," + Column + ")";
	}

	public class LexicalInfo : SourceLocation
	{
		public static readonly LexicalInfo Empty = new LexicalInfo(string.Empty);
		string _fullPath;

		public LexicalInfo(string fileName) : this(fileName, -1, -1)
		{
		}

		public LexicalInfo(string fileName, int line, int column) : base(line, column)
		{
			FileName = fileName;
		}

		public string FileName { get; }

		public string FullPath => _fullPath ??= GetFullPath(FileName);

		static string GetFullPath(string fileName)
		{
			try
			{
				return System.IO.Path.GetFullPath(fileName);
			}
			catch (System.Exception)
			{
				return fileName ?? string.Empty;
			}
		}

		public override string ToString() => FileName + base.ToString();
	}

	public class NodeCollection<T> : Collection<T> where T : Node
	{
		readonly Node _parent;

		public NodeCollection(Node parent)
		{
			_parent = parent;
		}

		public T Last => Count == 0 ? null : this[Count - 1];

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, _parent.Adopt(item));
		}

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, _parent.Adopt(item));
		}
	}

	public class ExpressionCollection : NodeCollection<Expression>
	{
		public ExpressionCollection(Node parent) : base(parent)
		{
		}
	}

	public enum NodeType
	{
		CompileUnit, Module, Import, NamespaceDeclaration, ClassDefinition, Field, Method, Property, ParameterDeclaration,
		Local, Declaration, Block, ExpressionStatement, ReturnStatement, IfStatement, ForStatement, YieldStatement,
		DeclarationStatement, ReferenceExpression, MemberReferenceExpression, GenericReferenceExpression,
		MethodInvocationExpression, SlicingExpression, BinaryExpression, CastExpression, TryCastExpression,
		TypeofExpression, SelfLiteralExpression, StringLiteralExpression, IntegerLiteralExpression,
		DoubleLiteralExpression, BoolLiteralExpression, NullLiteralExpression, ListLiteralExpression,
		ArrayLiteralExpression, HashLiteralExpression, CharLiteralExpression, TimeSpanLiteralExpression,
		RELiteralExpression, SimpleTypeReference, ArrayTypeReference, GenericTypeReference, CallableTypeReference
	}

	public enum BinaryOperatorType
	{
		Assign, Addition, Subtraction, Multiply, Division, Equality, Inequality, LessThan, GreaterThan,
		LessThanOrEqual, GreaterThanOrEqual, And, Or
	}

	[System.Flags]
	public enum TypeMemberModifiers
	{
		None = 0, Public = 1, Private = 2, Protected = 4, Internal = 8, Static = 16, Override = 32, Virtual = 64
	}

	public abstract class Node
	{
		static readonly SourceLocation InvalidLocation = new SourceLocation(-1, -1);
		LexicalInfo _lexicalInfo;
		SourceLocation _end;
		Dictionary<object, object> _annotations;

		public LexicalInfo LexicalInfo
		{
			get => _lexicalInfo ?? ParentNode?.LexicalInfo ?? LexicalInfo.Empty;
			set => _lexicalInfo = value;
		}

		public SourceLocation EndSourceLocation
		{
			get => _end ?? InvalidLocation;
			set => _end = value;
		}

		public Node ParentNode { get; internal set; }
		public IEntity Entity { get; set; }
		public NodeType NodeType => System.Enum.Parse<NodeType>(GetType().Name);
		public abstract void Accept(IAstVisitor visitor);

		public void Annotate(object key) => Annotate(key, key);

		public void Annotate(object key, object value)
		{
			(_annotations ??= new Dictionary<object, object>())[key] = value;
		}

		public bool ContainsAnnotation(object key) => _annotations != null && _annotations.ContainsKey(key);

		public object this[object key]
		{
			get => _annotations != null && _annotations.TryGetValue(key, out var value) ? value : null;
			set => Annotate(key, value);
		}

		internal T Adopt<T>(T child) where T : Node
		{
			if (child != null)
				child.ParentNode = this;
			return child;
		}

		public override string ToString() => BooPrinter.Print(this);
	}

	public class CompileUnit : Node
	{
		NodeCollection<Module> _modules;
		public NodeCollection<Module> Modules => _modules ??= new NodeCollection<Module>(this);
		public override void Accept(IAstVisitor v) => v.OnCompileUnit(this);
	}

	public class Module : Node
	{
		NodeCollection<TypeMember> _members;
		NodeCollection<Import> _imports;
		public string Name { get; set; }
		public NodeCollection<TypeMember> Members => _members ??= new NodeCollection<TypeMember>(this);
		public NodeCollection<Import> Imports => _imports ??= new NodeCollection<Import>(this);
		public override void Accept(IAstVisitor v) => v.OnModule(this);
	}

	public class Import : Node
	{
		public string Namespace { get; set; }
		public override void Accept(IAstVisitor v) => v.OnImport(this);
	}

	public class NamespaceDeclaration : Node
	{
		public string Name { get; set; }
		public override void Accept(IAstVisitor v) => v.OnNamespaceDeclaration(this);
	}

	public abstract class TypeMember : Node
	{
		public string Name { get; set; }
		public TypeMemberModifiers Modifiers { get; set; }
		public bool IsStatic => (Modifiers & TypeMemberModifiers.Static) != 0;
		public TypeDefinition DeclaringType => ParentNode as TypeDefinition;
	}

	public abstract class TypeDefinition : TypeMember
	{
		NodeCollection<TypeMember> _members;
		NodeCollection<TypeReference> _baseTypes;
		public NodeCollection<TypeMember> Members => _members ??= new NodeCollection<TypeMember>(this);
		public NodeCollection<TypeReference> BaseTypes => _baseTypes ??= new NodeCollection<TypeReference>(this);
		/// <summary>
		/// Always null in this stub, even for a class inside a module. Boo instead looks the
		/// namespace declaration up from the enclosing module.
		/// </summary>
		public NamespaceDeclaration EnclosingNamespace => null;
	}

	public class ClassDefinition : TypeDefinition
	{
		public override void Accept(IAstVisitor v) => v.OnClassDefinition(this);
	}

	public class Field : TypeMember
	{
		TypeReference _type;
		Expression _initializer;
		public TypeReference Type { get => _type; set => _type = Adopt(value); }
		public Expression Initializer { get => _initializer; set => _initializer = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnField(this);
	}

	public class Property : TypeMember
	{
		TypeReference _type;
		public TypeReference Type { get => _type; set => _type = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnProperty(this);
	}

	public class Method : TypeMember
	{
		NodeCollection<ParameterDeclaration> _parameters;
		NodeCollection<Local> _locals;
		TypeReference _returnType;
		Block _body;
		public NodeCollection<ParameterDeclaration> Parameters => _parameters ??= new NodeCollection<ParameterDeclaration>(this);
		public NodeCollection<Local> Locals => _locals ??= new NodeCollection<Local>(this);
		public TypeReference ReturnType { get => _returnType; set => _returnType = Adopt(value); }
		public Block Body { get => _body ??= Adopt(new Block()); set => _body = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnMethod(this);
	}

	public class ParameterDeclaration : Node
	{
		TypeReference _type;
		public string Name { get; set; }
		public TypeReference Type { get => _type; set => _type = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnParameterDeclaration(this);
	}

	public class Local : Node
	{
		public string Name { get; set; }
		public override void Accept(IAstVisitor v) => v.OnLocal(this);
	}

	public class Declaration : Node
	{
		TypeReference _type;
		public string Name { get; set; }
		public TypeReference Type { get => _type; set => _type = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnDeclaration(this);
	}

	public abstract class Statement : Node
	{
	}

	public class Block : Statement
	{
		NodeCollection<Statement> _statements;
		public NodeCollection<Statement> Statements => _statements ??= new NodeCollection<Statement>(this);
		public Statement LastStatement => Statements.Last;
		public override void Accept(IAstVisitor v) => v.OnBlock(this);
	}

	public class ExpressionStatement : Statement
	{
		Expression _expression;
		public Expression Expression { get => _expression; set => _expression = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnExpressionStatement(this);
	}

	public class ReturnStatement : Statement
	{
		Expression _expression;
		public Expression Expression { get => _expression; set => _expression = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnReturnStatement(this);
	}

	public class YieldStatement : Statement
	{
		Expression _expression;
		public Expression Expression { get => _expression; set => _expression = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnYieldStatement(this);
	}

	public class IfStatement : Statement
	{
		Expression _condition;
		Block _trueBlock, _falseBlock;
		public Expression Condition { get => _condition; set => _condition = Adopt(value); }
		public Block TrueBlock { get => _trueBlock; set => _trueBlock = Adopt(value); }
		public Block FalseBlock { get => _falseBlock; set => _falseBlock = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnIfStatement(this);
	}

	public class ForStatement : Statement
	{
		NodeCollection<Declaration> _declarations;
		Expression _iterator;
		Block _block;
		public NodeCollection<Declaration> Declarations => _declarations ??= new NodeCollection<Declaration>(this);
		public Expression Iterator { get => _iterator; set => _iterator = Adopt(value); }
		public Block Block { get => _block; set => _block = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnForStatement(this);
	}

	// Produced by the parser only; binding replaces it with an assignment and a method local.
	public class DeclarationStatement : Statement
	{
		Declaration _declaration;
		Expression _initializer;
		public Declaration Declaration { get => _declaration; set => _declaration = Adopt(value); }
		public Expression Initializer { get => _initializer; set => _initializer = Adopt(value); }
		internal LexicalInfo AssignLexicalInfo { get; set; }
		public override void Accept(IAstVisitor v) => v.OnDeclarationStatement(this);
	}

	public abstract class Expression : Node
	{
		public IType ExpressionType { get; set; }
	}

	public class ReferenceExpression : Expression
	{
		public ReferenceExpression()
		{
		}

		public ReferenceExpression(LexicalInfo lexicalInfo, string name)
		{
			LexicalInfo = lexicalInfo;
			Name = name;
		}

		public string Name { get; set; }
		public override void Accept(IAstVisitor v) => v.OnReferenceExpression(this);
	}

	public class MemberReferenceExpression : ReferenceExpression
	{
		Expression _target;
		public Expression Target { get => _target; set => _target = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnMemberReferenceExpression(this);
	}

	public class GenericReferenceExpression : Expression
	{
		Expression _target;
		NodeCollection<TypeReference> _arguments;
		public Expression Target { get => _target; set => _target = Adopt(value); }
		public NodeCollection<TypeReference> GenericArguments => _arguments ??= new NodeCollection<TypeReference>(this);
		public override void Accept(IAstVisitor v) => v.OnGenericReferenceExpression(this);
	}

	public class MethodInvocationExpression : Expression
	{
		Expression _target;
		ExpressionCollection _arguments;
		public Expression Target { get => _target; set => _target = Adopt(value); }
		public ExpressionCollection Arguments => _arguments ??= new ExpressionCollection(this);
		public override void Accept(IAstVisitor v) => v.OnMethodInvocationExpression(this);
	}

	public class SlicingExpression : Expression
	{
		Expression _target, _index;
		public Expression Target { get => _target; set => _target = Adopt(value); }
		public Expression Index { get => _index; set => _index = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnSlicingExpression(this);
	}

	public class BinaryExpression : Expression
	{
		Expression _left, _right;
		public BinaryOperatorType Operator { get; set; }
		public Expression Left { get => _left; set => _left = Adopt(value); }
		public Expression Right { get => _right; set => _right = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnBinaryExpression(this);
	}

	public class CastExpression : Expression
	{
		Expression _target;
		TypeReference _type;
		public Expression Target { get => _target; set => _target = Adopt(value); }
		public TypeReference Type { get => _type; set => _type = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnCastExpression(this);
	}

	public class TryCastExpression : Expression
	{
		Expression _target;
		TypeReference _type;
		public Expression Target { get => _target; set => _target = Adopt(value); }
		public TypeReference Type { get => _type; set => _type = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnTryCastExpression(this);
	}

	public class TypeofExpression : Expression
	{
		TypeReference _type;
		public TypeReference Type { get => _type; set => _type = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnTypeofExpression(this);
	}

	public class SelfLiteralExpression : Expression
	{
		public override void Accept(IAstVisitor v) => v.OnSelfLiteralExpression(this);
	}

	public abstract class LiteralExpression : Expression
	{
		public virtual object ValueObject => null;
	}

	public class StringLiteralExpression : LiteralExpression
	{
		public string Value { get; set; }
		public override object ValueObject => Value;
		public override void Accept(IAstVisitor v) => v.OnStringLiteralExpression(this);
	}

	public class IntegerLiteralExpression : LiteralExpression
	{
		public long Value { get; set; }
		public override object ValueObject => Value;
		public override void Accept(IAstVisitor v) => v.OnIntegerLiteralExpression(this);
	}

	public class DoubleLiteralExpression : LiteralExpression
	{
		public double Value { get; set; }
		public override object ValueObject => Value;
		public override void Accept(IAstVisitor v) => v.OnDoubleLiteralExpression(this);
	}

	public class BoolLiteralExpression : LiteralExpression
	{
		public bool Value { get; set; }
		public override object ValueObject => Value;
		public override void Accept(IAstVisitor v) => v.OnBoolLiteralExpression(this);
	}

	public class NullLiteralExpression : LiteralExpression
	{
		public override void Accept(IAstVisitor v) => v.OnNullLiteralExpression(this);
	}

	public class CharLiteralExpression : LiteralExpression
	{
		public string Value { get; set; }
		public override void Accept(IAstVisitor v) => v.OnCharLiteralExpression(this);
	}

	public class TimeSpanLiteralExpression : LiteralExpression
	{
		public System.TimeSpan Value { get; set; }
		public string ToCodeString() => Value.TotalMilliseconds + "ms";
		public override void Accept(IAstVisitor v) => v.OnTimeSpanLiteralExpression(this);
	}

	public class RELiteralExpression : LiteralExpression
	{
		public string Value { get; set; }
		public override void Accept(IAstVisitor v) => v.OnRELiteralExpression(this);
	}

	public class ListLiteralExpression : LiteralExpression
	{
		ExpressionCollection _items;
		public ExpressionCollection Items => _items ??= new ExpressionCollection(this);
		public override void Accept(IAstVisitor v) => v.OnListLiteralExpression(this);
	}

	public class ArrayLiteralExpression : LiteralExpression
	{
		ExpressionCollection _items;
		public ExpressionCollection Items => _items ??= new ExpressionCollection(this);
		public override void Accept(IAstVisitor v) => v.OnArrayLiteralExpression(this);
	}

	/// <summary>
	/// This stub keeps no entries. Boo's hash literal holds its key-value pairs in Items.
	/// </summary>
	public class HashLiteralExpression : LiteralExpression
	{
		public override void Accept(IAstVisitor v) => v.OnHashLiteralExpression(this);
	}

	public abstract class TypeReference : Node
	{
	}

	public class SimpleTypeReference : TypeReference
	{
		public string Name { get; set; }
		public override void Accept(IAstVisitor v) => v.OnSimpleTypeReference(this);
	}

	public class ArrayTypeReference : TypeReference
	{
		TypeReference _elementType;
		public TypeReference ElementType { get => _elementType; set => _elementType = Adopt(value); }
		public override void Accept(IAstVisitor v) => v.OnArrayTypeReference(this);
	}

	public class GenericTypeReference : SimpleTypeReference
	{
		NodeCollection<TypeReference> _arguments;
		public NodeCollection<TypeReference> GenericArguments => _arguments ??= new NodeCollection<TypeReference>(this);
		public override void Accept(IAstVisitor v) => v.OnGenericTypeReference(this);
	}

	/// <summary>
	/// No parameters or return type here. Boo's callable type reference carries both.
	/// </summary>
	public class CallableTypeReference : TypeReference
	{
		public override void Accept(IAstVisitor v) => v.OnCallableTypeReference(this);
	}
}
