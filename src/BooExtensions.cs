/*
 * Extension helpers that turn Boo compiler entities and AST nodes into the updater framework's
 * type and member reference specs, answer structural questions about nodes, and convert between
 * Boo source locations and the framework's positions and ranges. Reference specs come from
 * reflection for external entities and from AST definitions for a script's own types and methods.
 * Type checks such as IsSubTypeOf compare those specs while walking base types.
 */
using System;
using System.Linq;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;
using APIUpdater.Framework.Core.Replacements;
using Boo.Lang.Compiler.TypeSystem.Reflection;
using Boo.Lang.Compiler.TypeSystem.Internal;
using APIUpdater.Framework.Configuration;
using Boo.Lang.Environments;
using APIUpdater.Framework.Util;

namespace BooUpdater
{
	public static partial class BooExtensions
	{
		/// <summary>
		/// Formats the return type's short name, the declaring type's full name, "::", the method
		/// name, and a parenthesized, comma-separated list of each parameter's type full name and
		/// FullName.
		/// </summary>
		public static string FullMethodName (this IMethod method)
		{
			return string.Format ("{0} {1}::{2}({3})", method.ReturnType.Name,
				method.DeclaringType.FullName, method.Name,
				string.Join (",", method.GetParameters ().Select (p => p.Type.FullName + " " + p.FullName)));
		}
				
		/// <summary>
		/// Only these six literal kinds count, and any other node type gives false.
		/// </summary>
		public static bool IsLiteralExpression (this Expression expr)
		{
			switch (expr.NodeType) {
				case NodeType.BoolLiteralExpression:
				case NodeType.DoubleLiteralExpression:
				case NodeType.IntegerLiteralExpression:
				case NodeType.ListLiteralExpression:
				case NodeType.RELiteralExpression:
				case NodeType.StringLiteralExpression:
					return true;
				default:
					return false;
			}
		}
		
		/// <summary>
		/// Applies only to a node bound to the builtin eval whose parent invocation has exactly two
		/// arguments; the second argument's type is returned when it is external, otherwise null.
		/// </summary>
		public static ExternalType ValueTypeInstantiation (this Node node)
		{
			var methodInvocation = node.ParentNode as MethodInvocationExpression;
			if (node.Entity != BuiltinFunction.Eval || methodInvocation == null || methodInvocation.Arguments.Count != 2)
				return null;
				
			return methodInvocation.Arguments[1].ExpressionType as ExternalType;
		}
		
		public static bool IsInferredElementType (this Node node)
		{
			// A node with a valid end location is never inferred; otherwise it must be the return
			// type of its parent method or the type of its parent field or property.
			if (node.EndSourceLocation.IsValid)
				return false;
			var method = node.ParentNode as Method;
			if (method != null)
				return method.ReturnType == node;
			
			var field = node.ParentNode as Field;
			if (field != null)
				return field.Type == node;
			
			var property = node.ParentNode as Property;
			if (property != null)
				return property.Type == node;
			
			return false;
		}
		
		public static bool IsCtorInvocation (this Node node)
		{
			var method = node as MethodInvocationExpression;
			if (method == null)
				return false;
			
			return method.Target.Entity.EntityType == EntityType.Constructor;
		}
		
		
		public static Statement FindRootStatement (this Node node)
		{
			return FindParent<Statement>(node);
		}
		
		public static Node FindExpressionRoot (this Node node)
		{
			var visitor = new RootReferenceExtractor ();
			node.Accept (visitor);
			return visitor.Root;
		}
		
		/// <summary>
		/// External types map through their reflection type, a script's own types through their
		/// definitions, and external constructors to their declaring type; any other entity gives
		/// null.
		/// </summary>
		public static TypeReferenceSpec AsReferenceSpec (this IEntity entity)
		{
			var external = entity as ExternalType;
			if (external != null)
				return AsTypeReference (external.ActualType);
			
			var internalType = entity as AbstractInternalType;
			if (internalType != null)
				return TypeReferenceSpecFor (internalType.TypeDefinition);
			
			var ctor = entity as ExternalConstructor;
			if (ctor == null)
				return null;
			
			var declaringType = (ExternalType)ctor.DeclaringType;
			
			return AsTypeReference (declaringType.ActualType);
		}
		
		/// <summary>
		/// The name is passed through RemoveRankInformation and generic arguments are attached; a
		/// non-generic type gets null GenericArguments.
		/// </summary>
		public static TypeReferenceSpec AsTypeReference (this Type type)
		{
			var typeReference = new TypeReferenceSpec (null, type.Namespace, type.Name.RemoveRankInformation ()) { GenericArguments = GenericArgumentsFor(type) };
			while (type.DeclaringType != null) {
				type = type.DeclaringType;
				typeReference.DeclaringType = new TypeReferenceSpec (null, type.Namespace, type.Name.RemoveRankInformation ()) { GenericArguments = GenericArgumentsFor (type) };
			}
			
			return typeReference;
		}

		static System.Collections.Generic.IList<string> GenericArgumentsFor (Type type)
		{
			// Null rather than an empty list marks a non-generic type.
			if (!type.IsGenericType)
				return null;
				
			return type.GetGenericArguments().Select (t => NormalizedAsILInnerClassName (t)).ToList();
		}
		
		static TypeReferenceSpec TypeReferenceSpecFor (TypeDefinition type)
		{
			var currentType = type;
			// A type outside any namespace gets a null namespace, and the walk over enclosing
			// types stops at the first declaring node that is not bound to a type.
			var typeReference = new TypeReferenceSpec (null, currentType.EnclosingNamespace != null ? currentType.EnclosingNamespace.Name : null, currentType.Name);
			while (currentType.DeclaringType != null && currentType.DeclaringType.Entity.EntityType == EntityType.Type) {
				currentType = currentType.DeclaringType;
				typeReference.DeclaringType = new TypeReferenceSpec (null, currentType.EnclosingNamespace != null ? currentType.EnclosingNamespace.Name : null, currentType.Name);
			}
			
			return typeReference;
		}

		
		public static MemberReferenceSpec AsReferenceSpec (this IExternalEntity entity)
		{
			// Constructors get no member spec here, so callers receive null.
			if (entity.EntityType == EntityType.Constructor)
				return null;

			var type = entity.MemberInfo.DeclaringType;
			// Fields and properties are described by declaring type, name and the ElementType of
			// the member's type, with no parameter list.
			if (entity.EntityType != EntityType.Method) {
				var propertyType = ((IMember)entity).Type.ElementType;
				
				return new MemberReferenceSpec (
					AsTypeReference (type),
					entity.MemberInfo.Name,
					AsReferenceSpec (propertyType)
				);
			}
			
			var info = (System.Reflection.MethodInfo)entity.MemberInfo;
			System.Collections.Generic.IList<string> genericArguments = null;
			// For a generic method the generic definition replaces the constructed one, so return
			// and parameter types come from that definition, and GenericArguments holds its type
			// parameter names.
			if (info.IsGenericMethod) {
				var externalMethod = (ExternalMethod)entity;
				info = (System.Reflection.MethodInfo)((ExternalMethod)externalMethod.ConstructedInfo.GenericDefinition).MemberInfo;
				genericArguments = info.GetGenericArguments ().Select (ga => ga.Name).ToList ();
			}
			// Array, by-ref and pointer return types are reduced to their element type, and a
			// type-parameter return type becomes a bare name spec with no namespace.
			var returnType = info.ReturnType.HasElementType ? info.ReturnType.GetElementType () : info.ReturnType;
			var referenceSpec = new MemberReferenceSpec (
				AsTypeReference (type),
				entity.MemberInfo.Name,
				returnType.IsGenericParameter ?
					new TypeReferenceSpec (null, null, returnType.Name) :
					AsTypeReference (returnType),
				true,
				info.GetParameters ().Select (p => AsTypeReference (p.ParameterType)).ToArray ()
			);
			
			referenceSpec.GenericArguments = genericArguments;
			return referenceSpec;
		}
		
		public static MemberReferenceSpec AsReferenceSpec (this IMethod entity)
		{
			var external = entity as IExternalEntity;
			// External methods are described from reflection, a script's own methods from their
			// bound types; an internal method with an unresolved return type gives null.
			if (external != null && external.EntityType == EntityType.Method) {
				return AsReferenceSpec (external);
			} else {
				var internalMethod = entity as InternalMethod;
				if (internalMethod != null) {
					var method = (Method) internalMethod.Node;
					if (method.ReturnType.Entity is Error)
						return null;
					return new MemberReferenceSpec (
						AsReferenceSpec (internalMethod.DeclaringType),
						internalMethod.Name,
						AsReferenceSpec (method.ReturnType.Entity),
						true,
						internalMethod.GetParameters ().Select (p => AsReferenceSpec (p.Type)).ToArray ()
					);
				}
				return null;
			}
		}
		
		/// <summary>
		/// A null file name becomes an empty string.
		/// </summary>
		public static LexicalInfo AsLexicalInfo (this SourceLocation self, string fileName = null)
		{
			return new LexicalInfo (fileName ?? string.Empty, self.Line, self.Column);
		}
		
		internal static SourceLocation OffsetedBy (this SourceLocation self, int lines, int columns)
		{
			return new SourceLocation (self.Line + lines, self.Column + columns);
		}
		
		internal static LexicalInfo OffsetedBy (this LexicalInfo self, int lines, int columns)
		{
			return new LexicalInfo (self.FileName, self.Line + lines, self.Column + columns);
		}
		
		internal static LexicalInfo AtColumn (this LexicalInfo self, int column)
		{
			return new LexicalInfo (self.FileName, self.Line, column);
		}
		
		internal static SourceLocation AsSourceLocation (this LexicalInfo self)
		{
			return new SourceLocation (self.Line, self.Column);
		}
		
		internal static SourceRange SourceRange(this Node self)
		{
			return new SourceRange (self.LexicalInfo.Line, self.LexicalInfo.Column, self.EndSourceLocation.Line, self.EndSourceLocation.Column);
		}
		
		/// <summary>
		/// The range stays on one line and ends desiredLength columns later: column 10 with length
		/// 3 ends at column 13.
		/// </summary>
		internal static SourceRange SourceRangeWithLength(this LexicalInfo self, int desiredLength)
		{
			return new SourceRange (self.Line, self.Column, self.Line, self.Column + desiredLength);
		}
		
		internal static SourcePosition SourcePosition (this Node self)
		{
			return SourcePosition (self.LexicalInfo);
		}
		
		internal static SourcePosition SourcePosition (this LexicalInfo self)
		{
			return new SourcePosition (self.Line, self.Column);
		}
		
		internal static SourcePosition SourcePosition (this SourceLocation self)
		{
			return new SourcePosition (self.Line, self.Column);
		}
		
		/// <summary>
		/// Checks the type itself first, then each base type in turn, until BaseType is null.
		/// </summary>
		internal static bool IsSubTypeOf (this IType type, TypeReferenceSpec potentialSuperType)
		{
			var traversingType = type;
			while (traversingType != null) {
				if (traversingType.AsReferenceSpec().Matches (potentialSuperType))
					return true;
				traversingType = traversingType.BaseType;
			}
			return false;
		}
		
		internal static string SourceCodeInformation (this Expression self)
		{
			// Produces "path (line, column)" from the expression's lexical info.
			return string.Format ("{0} ({1}, {2})", self.LexicalInfo.FullPath, self.LexicalInfo.Line, self.LexicalInfo.Column);
		}

		static string NormalizedAsILInnerClassName (Type type)
		{
			// Generic parameters have no FullName in reflection, so their bare name is used.
			if (type.IsGenericParameter)
				return type.Name;

			return type.FullName.NormalizedAsILInnerClassName ();
		}

	}
}
