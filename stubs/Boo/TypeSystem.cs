// Stand-in for the Boo compiler: entities of the type system (external, internal, generic).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem.Generics;
using Boo.Lang.Compiler.TypeSystem.Reflection;

namespace Boo.Lang.Compiler.TypeSystem
{
	public enum EntityType
	{
		Type, Method, Constructor, Field, Property, Event, Local, Parameter, BuiltinFunction, Namespace, Ambiguous, Error
	}

	public interface IEntity
	{
		string Name { get; }
		string FullName { get; }
		EntityType EntityType { get; }
	}

	public interface ITypedEntity : IEntity
	{
		IType Type { get; }
	}

	public interface IType : ITypedEntity
	{
		IType BaseType { get; }
		IType ElementType { get; }
		bool IsArray { get; }
		bool IsValueType { get; }
	}

	public interface IMember : ITypedEntity
	{
		IType DeclaringType { get; }
		bool IsStatic { get; }
	}

	public interface IMethod : IMember
	{
		IType ReturnType { get; }
		IParameter[] GetParameters();
	}

	public interface IConstructor : IMethod
	{
	}

	public interface IProperty : IMember
	{
	}

	public interface IField : IMember
	{
	}

	public interface IParameter : ITypedEntity
	{
	}

	public interface ILocalEntity : ITypedEntity
	{
	}

	public interface IExternalEntity : IEntity
	{
		MemberInfo MemberInfo { get; }
	}

	public static class EntityExtensions
	{
		public static bool IsAmbiguous(this IEntity entity) => entity != null && entity.EntityType == EntityType.Ambiguous;
	}

	// The type of whatever failed to bind.
	public sealed class Error : IType
	{
		public static readonly Error Default = new Error();
		public string Name => "error";
		public string FullName => "error";
		public EntityType EntityType => EntityType.Error;
		public IType Type => this;
		public IType BaseType => null;
		public IType ElementType => this;
		public bool IsArray => false;
		public bool IsValueType => false;
	}

	public sealed class BuiltinFunction : IEntity
	{
		public static readonly BuiltinFunction Eval = new BuiltinFunction("__eval__");
		public static readonly BuiltinFunction InitValueType = new BuiltinFunction("__initobj__");

		BuiltinFunction(string name)
		{
			Name = name;
		}

		public string Name { get; }
		public string FullName => Name;
		public EntityType EntityType => EntityType.BuiltinFunction;
	}

	public sealed class Ambiguous : IEntity
	{
		public Ambiguous(IEnumerable<IEntity> entities)
		{
			Entities = entities.ToArray();
		}

		public IEntity[] Entities { get; }
		public string Name => Entities.Length > 0 ? Entities[0].Name : string.Empty;
		public string FullName => Entities.Length > 0 ? Entities[0].FullName : string.Empty;
		public EntityType EntityType => EntityType.Ambiguous;
	}

	public sealed class NamespaceEntity : IEntity
	{
		public NamespaceEntity(string fullName)
		{
			FullName = fullName;
		}

		public string Name => FullName.Substring(FullName.LastIndexOf('.') + 1);
		public string FullName { get; }
		public EntityType EntityType => EntityType.Namespace;
	}

	public abstract class ExternalMember : IMember, IExternalEntity
	{
		protected ExternalMember(MemberInfo info)
		{
			MemberInfo = info;
		}

		public MemberInfo MemberInfo { get; }
		public string Name => MemberInfo.Name;
		public string FullName => DeclaringType.FullName + "." + Name;
		public abstract EntityType EntityType { get; }
		public abstract IType Type { get; }
		public abstract bool IsStatic { get; }
		public IType DeclaringType => ReflectionCache.ForType(MemberInfo.DeclaringType);
	}

	public class ExternalProperty : ExternalMember, IProperty
	{
		internal ExternalProperty(PropertyInfo info) : base(info)
		{
		}

		PropertyInfo Info => (PropertyInfo)MemberInfo;
		public override EntityType EntityType => EntityType.Property;
		public override IType Type => ReflectionCache.ForType(Info.PropertyType);
		public override bool IsStatic => (Info.GetMethod ?? Info.SetMethod)?.IsStatic ?? false;
	}

	// Boo's names for the primitive types.
	public static class Primitives
	{
		public static readonly Dictionary<string, System.Type> ByName = new Dictionary<string, System.Type>
		{
			{ "object", typeof(object) }, { "string", typeof(string) }, { "int", typeof(int) }, { "uint", typeof(uint) },
			{ "long", typeof(long) }, { "ulong", typeof(ulong) }, { "short", typeof(short) }, { "ushort", typeof(ushort) },
			{ "byte", typeof(byte) }, { "sbyte", typeof(sbyte) }, { "single", typeof(float) }, { "double", typeof(double) },
			{ "decimal", typeof(decimal) }, { "bool", typeof(bool) }, { "char", typeof(char) }, { "void", typeof(void) }
		};

		static readonly Dictionary<System.Type, string> ByType = ByName.ToDictionary(pair => pair.Value, pair => pair.Key);

		public static string NameOf(System.Type type) => ByType.TryGetValue(type, out var name) ? name : null;

		public static bool IsNumeric(System.Type type) => type.IsPrimitive && type != typeof(bool) && type != typeof(char) || type == typeof(decimal);
	}
}

namespace Boo.Lang.Compiler.TypeSystem.Reflection
{
	// One entity per System.Type or MemberInfo.
	public static class ReflectionCache
	{
		static readonly Dictionary<MemberInfo, IEntity> Entities = new Dictionary<MemberInfo, IEntity>();

		public static ExternalType ForType(System.Type type) => type == null ? null : (ExternalType)ForMember(type);

		public static IEntity ForMember(MemberInfo member)
		{
			lock (Entities)
			{
				if (Entities.TryGetValue(member, out var entity))
					return entity;
				switch (member)
				{
					case System.Type type: entity = new ExternalType(type); break;
					case ConstructorInfo ctor: entity = new ExternalConstructor(ctor); break;
					case MethodInfo method: entity = new ExternalMethod(method); break;
					case PropertyInfo property: entity = new ExternalProperty(property); break;
					case FieldInfo field: entity = new ExternalField(field); break;
					default: return null;
				}
				Entities.Add(member, entity);
				return entity;
			}
		}
	}

	public class ExternalType : IType
	{
		internal ExternalType(System.Type type)
		{
			ActualType = type;
		}

		public System.Type ActualType { get; }
		public string Name => ActualType.Name;
		public string FullName => Primitives.NameOf(ActualType) ?? ActualType.FullName ?? ActualType.Name;
		public EntityType EntityType => EntityType.Type;
		public IType Type => this;
		public IType BaseType => ReflectionCache.ForType(ActualType.BaseType);
		public IType ElementType => ActualType.IsArray ? ReflectionCache.ForType(ActualType.GetElementType()) : this;
		public bool IsArray => ActualType.IsArray;
		public bool IsValueType => ActualType.IsValueType;
	}

	public class ExternalMethod : ExternalMember, IMethod
	{
		IParameter[] _parameters;

		internal ExternalMethod(MethodBase info) : base(info)
		{
			// As in reflection, a generic definition is constructed over its own type parameters.
			if (info is MethodInfo method && method.IsGenericMethod)
				ConstructedInfo = new GenericConstructedInfo(method.IsGenericMethodDefinition ? this : ReflectionCache.ForMember(method.GetGenericMethodDefinition()), method.GetGenericArguments().Select(ReflectionCache.ForType));
		}

		public MethodBase MethodInfo => (MethodBase)MemberInfo;
		public GenericConstructedInfo ConstructedInfo { get; }
		public override EntityType EntityType => EntityType.Method;
		public override IType Type => ReturnType;
		public override bool IsStatic => MethodInfo.IsStatic;
		public virtual IType ReturnType => ReflectionCache.ForType(((MethodInfo)MethodInfo).ReturnType);
		public IParameter[] GetParameters() => _parameters ??= MethodInfo.GetParameters().Select(p => (IParameter)new ExternalParameter(p)).ToArray();
	}

	public class ExternalConstructor : ExternalMethod, IConstructor
	{
		internal ExternalConstructor(ConstructorInfo info) : base(info)
		{
		}

		public override EntityType EntityType => EntityType.Constructor;
		public override IType ReturnType => ReflectionCache.ForType(typeof(void));
	}

	public class ExternalField : ExternalMember, IField
	{
		internal ExternalField(FieldInfo info) : base(info)
		{
		}

		public override EntityType EntityType => EntityType.Field;
		public override IType Type => ReflectionCache.ForType(((FieldInfo)MemberInfo).FieldType);
		public override bool IsStatic => ((FieldInfo)MemberInfo).IsStatic;
	}

	public class ExternalParameter : IParameter
	{
		internal ExternalParameter(ParameterInfo info)
		{
			ParameterInfo = info;
		}

		public ParameterInfo ParameterInfo { get; }
		public string Name => ParameterInfo.Name;
		public string FullName => Name;
		public EntityType EntityType => EntityType.Parameter;
		public IType Type => ReflectionCache.ForType(ParameterInfo.ParameterType);
	}
}

namespace Boo.Lang.Compiler.TypeSystem.Internal
{
	public abstract class AbstractInternalType : IType
	{
		protected AbstractInternalType(TypeDefinition node)
		{
			TypeDefinition = node;
		}

		public TypeDefinition TypeDefinition { get; }
		public string Name => TypeDefinition.Name;
		/// <summary>
		/// FullName here is only the bare type name, whereas Boo's internal types report the full
		/// name of their definition node, namespace included.
		/// </summary>
		public string FullName => TypeDefinition.Name;
		public EntityType EntityType => EntityType.Type;
		public IType Type => this;
		public IType BaseType { get; internal set; }
		public IType ElementType => this;
		public bool IsArray => false;
		public bool IsValueType => false;
	}

	public class InternalClass : AbstractInternalType
	{
		public InternalClass(ClassDefinition node) : base(node)
		{
		}
	}

	public abstract class InternalMember : IMember
	{
		protected InternalMember(TypeMember node, IType declaringType)
		{
			Node = node;
			DeclaringType = declaringType;
		}

		public TypeMember Node { get; }
		public string Name => Node.Name;
		public string FullName => DeclaringType.FullName + "." + Name;
		public abstract EntityType EntityType { get; }
		public IType Type { get; internal set; }
		public IType DeclaringType { get; }
		public bool IsStatic => Node.IsStatic;
	}

	public class InternalMethod : InternalMember, IMethod
	{
		public InternalMethod(Method node, IType declaringType) : base(node, declaringType)
		{
		}

		public override EntityType EntityType => EntityType.Method;
		public IType ReturnType => Type;
		public IParameter[] GetParameters() => ((Method)Node).Parameters.Select(p => p.Entity).OfType<IParameter>().ToArray();
	}

	public class InternalField : InternalMember, IField
	{
		public InternalField(Field node, IType declaringType) : base(node, declaringType)
		{
		}

		public override EntityType EntityType => EntityType.Field;
		/// <summary>
		/// Always false and null in this stub; Boo's InternalField can report a static final field
		/// with a constant initializer as a literal and give its value.
		/// </summary>
		public bool IsLiteral => false;
		public object StaticValue => null;
	}

	public class InternalLocal : ILocalEntity
	{
		public InternalLocal(string name, IType type, bool isExplicit, Declaration originalDeclaration)
		{
			Name = name;
			Type = type;
			IsExplicit = isExplicit;
			OriginalDeclaration = originalDeclaration;
		}

		public string Name { get; }
		public string FullName => Name;
		public EntityType EntityType => EntityType.Local;
		public IType Type { get; internal set; }
		public bool IsExplicit { get; }
		public Declaration OriginalDeclaration { get; }
	}

	public class InternalParameter : IParameter
	{
		public InternalParameter(string name, IType type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; }
		public string FullName => Name;
		public EntityType EntityType => EntityType.Parameter;
		public IType Type { get; }
	}
}

namespace Boo.Lang.Compiler.TypeSystem.Generics
{
	public class GenericConstructedInfo
	{
		public GenericConstructedInfo(IEntity definition, IEnumerable<IType> arguments)
		{
			GenericDefinition = definition;
			GenericArguments = arguments.ToArray();
		}

		public IEntity GenericDefinition { get; }
		public IType[] GenericArguments { get; }
	}

	// A generic method with a type argument that reflection can't construct (a script class).
	public class GenericConstructedMethod : IMethod
	{
		public GenericConstructedMethod(IMethod definition, IType[] arguments)
		{
			GenericDefinition = definition;
			GenericArguments = arguments;
		}

		public IMethod GenericDefinition { get; }
		public IType[] GenericArguments { get; }
		public string Name => GenericDefinition.Name;
		public string FullName => GenericDefinition.FullName;
		public EntityType EntityType => EntityType.Method;
		public IType Type => ReturnType;
		public IType DeclaringType => GenericDefinition.DeclaringType;
		public bool IsStatic => GenericDefinition.IsStatic;
		/// <summary>
		/// Returns the definition's parameters unchanged, so their types still hold the generic
		/// parameters; Boo's GenericConstructedMethod maps them onto the type arguments.
		/// </summary>
		public IParameter[] GetParameters() => GenericDefinition.GetParameters();

		public IType ReturnType
		{
			get
			{
				// Only a return type that is itself one of the method's own type parameters is
				// replaced by the matching argument. A type built from one, such as T[] or List[of
				// T], comes back from the definition unchanged, whereas Boo maps every generic
				// parameter it contains.
				var returnType = ((GenericDefinition as ExternalMethod)?.MethodInfo as MethodInfo)?.ReturnType;
				return returnType != null && returnType.IsGenericParameter && returnType.DeclaringMethod != null && returnType.GenericParameterPosition < GenericArguments.Length
					? GenericArguments[returnType.GenericParameterPosition]
					: GenericDefinition.ReturnType;
			}
		}
	}

	// A generic type with a type argument that reflection can't construct (a script class).
	public class GenericConstructedType : IType
	{
		public GenericConstructedType(IType definition, IType[] arguments)
		{
			ConstructedInfo = new GenericConstructedInfo(definition, arguments);
		}

		public GenericConstructedInfo ConstructedInfo { get; }
		IType Definition => (IType)ConstructedInfo.GenericDefinition;
		public string Name => Definition.Name;
		public string FullName => Definition.FullName + "[of " + string.Join(", ", ConstructedInfo.GenericArguments.Select(a => a.FullName)) + "]";
		public EntityType EntityType => EntityType.Type;
		public IType Type => this;
		/// <summary>
		/// The definition's base type is returned unmapped, so a base type that uses the generic
		/// parameters keeps them; Boo's GenericConstructedType substitutes the type arguments.
		/// </summary>
		public IType BaseType => Definition.BaseType;
		public IType ElementType => this;
		public bool IsArray => false;
		public bool IsValueType => Definition.IsValueType;
	}
}
