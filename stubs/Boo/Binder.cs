// Stand-in for the Boo compiler: name resolution and binding by reflection over the references.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;
using Boo.Lang.Compiler.TypeSystem.Generics;
using Boo.Lang.Compiler.TypeSystem.Internal;
using Boo.Lang.Compiler.TypeSystem.Reflection;

namespace Boo.Lang.Compiler.TypeSystem
{
	// Finds types: script classes, primitive names, full names, bare names through the current module's imports.
	public class NameResolutionService
	{
		readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
		readonly HashSet<string> _namespaces = new HashSet<string>();
		readonly Dictionary<string, InternalClass> _classes = new Dictionary<string, InternalClass>();

		public NameResolutionService(IEnumerable<Assembly> assemblies)
		{
			foreach (var type in assemblies.Distinct().SelectMany(assembly => assembly.GetExportedTypes()))
			{
				if (type.FullName == null)
					continue;
				_types.TryAdd(type.FullName.Replace('+', '.'), type);
				for (var ns = type.Namespace; !string.IsNullOrEmpty(ns); ns = ns.Substring(0, Math.Max(0, ns.LastIndexOf('.'))))
					_namespaces.Add(ns);
			}
		}

		public Boo.Lang.Compiler.Ast.Module CurrentModule { get; set; }

		public bool IsNamespace(string name) => _namespaces.Contains(name);

		internal void Register(InternalClass type) => _classes.TryAdd(type.Name, type);

		// A type by qualified or bare name; arity selects a generic definition (List`1).
		public IType ResolveType(string name, int arity = 0)
		{
			if (arity == 0 && _classes.TryGetValue(name, out var internalType))
				return internalType;
			if (arity == 0 && Primitives.ByName.TryGetValue(name, out var primitive))
				return ReflectionCache.ForType(primitive);
			var key = arity > 0 ? name + "`" + arity : name;
			if (_types.TryGetValue(key, out var type))
				return ReflectionCache.ForType(type);
			foreach (var import in CurrentModule?.Imports ?? Enumerable.Empty<Import>())
			{
				if (_types.TryGetValue(import.Namespace + "." + key, out type))
					return ReflectionCache.ForType(type);
			}
			return null;
		}

		/// <summary>
		/// Only types are found here, through ResolveType, and a namespace name gives null. Boo's
		/// qualified-name lookup also yields namespaces.
		/// </summary>
		public IEntity ResolveQualifiedName(string name) => string.IsNullOrEmpty(name) ? null : ResolveType(name);

		// The [Extension] methods of that name declared by types of the current module's imported namespaces.
		internal IMethod[] ResolveExtensionMethods(string name) =>
			(CurrentModule?.Imports ?? Enumerable.Empty<Import>()).Select(import => import.Namespace).Distinct()
				.SelectMany(ns => _types.Values.Where(type => type.Namespace == ns))
				.SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
				.Where(method => method.Name == name && method.IsDefined(typeof(ExtensionAttribute), false))
				.Select(method => (IMethod)ReflectionCache.ForMember(method))
				.ToArray();
	}
}

namespace Boo.Lang.Compiler.Steps
{
	// Binds imports, script classes, type references, members and method bodies.
	public class BindAndResolve : AbstractCompilerStep
	{
		public override void Run() => new Binder(Context, NameResolutionService).Run();
	}

	sealed class Binder
	{
		readonly CompilerContext _context;
		readonly NameResolutionService _names;
		readonly HashSet<Method> _bound = new HashSet<Method>();
		Dictionary<string, ITypedEntity> _scope = new Dictionary<string, ITypedEntity>();
		InternalClass _class;
		Method _method;
		List<IType> _returned;

		public Binder(CompilerContext context, NameResolutionService names)
		{
			_context = context;
			_names = names;
		}

		static IType Ext(Type type) => ReflectionCache.ForType(type);

		void Report(string code, Node node, string message) => _context.Errors.Add(new CompilerError(code, node.LexicalInfo, message));

		static IEnumerable<ClassDefinition> Classes(IEnumerable<TypeMember> members) =>
			members.OfType<ClassDefinition>().SelectMany(c => new[] { c }.Concat(Classes(c.Members)));

		public void Run()
		{
			var modules = _context.CompileUnit.Modules.ToArray();
			foreach (var type in modules.SelectMany(m => Classes(m.Members)))
			{
				type.Entity = new InternalClass(type);
				_names.Register((InternalClass)type.Entity);
			}
			foreach (var module in modules)
			{
				_names.CurrentModule = module;
				foreach (var import in module.Imports)
				{
					if (_names.IsNamespace(import.Namespace))
						import.Entity = new NamespaceEntity(import.Namespace);
					else
						Report("BCE0021", import, "Namespace '" + import.Namespace + "' not found, maybe you forgot to add an assembly reference?");
				}
				foreach (var type in Classes(module.Members))
					BindSignatures(type);
			}
			foreach (var module in modules)
			{
				_names.CurrentModule = module;
				foreach (var type in Classes(module.Members))
					BindBodies(type);
			}
			_names.CurrentModule = null;
		}

		void BindSignatures(ClassDefinition node)
		{
			var type = (InternalClass)node.Entity;
			var bases = node.BaseTypes.Select(BindType).ToArray();
			type.BaseType = Ext(typeof(object));
			var baseType = bases.FirstOrDefault(b => b is AbstractInternalType || b is ExternalType e && !e.ActualType.IsInterface);
			var chain = new HashSet<IType>();
			for (var t = baseType; t != null && chain.Count < 1000; t = t.BaseType)
				chain.Add(t);
			if (baseType != null && !chain.Contains(type))
				type.BaseType = baseType;
			foreach (var member in node.Members)
			{
				if (member is Field field)
				{
					field.Entity = new InternalField(field, type) { Type = field.Type == null ? Ext(typeof(object)) : BindType(field.Type) };
				}
				else if (member is Method method)
				{
					foreach (var parameter in method.Parameters)
						parameter.Entity = new InternalParameter(parameter.Name, parameter.Type == null ? Ext(typeof(object)) : BindType(parameter.Type));
					method.Entity = new InternalMethod(method, type) { Type = method.ReturnType == null ? null : BindType(method.ReturnType) };
				}
			}
		}

		void BindBodies(ClassDefinition node)
		{
			_class = (InternalClass)node.Entity;
			foreach (var member in node.Members.OfType<Field>().Concat<TypeMember>(node.Members.OfType<Method>()).ToArray())
			{
				_scope.Clear();
				if (member is Field field && field.Initializer != null)
				{
					field.Initializer = Bind(field.Initializer);
					if (field.Type == null && field.Initializer.ExpressionType != null)
						((InternalField)field.Entity).Type = field.Initializer.ExpressionType;
				}
				else if (member is Method method)
				{
					BindBody(method);
				}
			}
		}

		// Binds a method's body once, first when a call needs its return type; a method without
		// one written returns void, or the type of the values it returns, under a reference
		// without text named by that type.
		void BindBody(Method method)
		{
			if (!_bound.Add(method))
				return;
			var outer = (_class, _method, _scope, _returned);
			(_class, _method, _scope, _returned) = ((InternalClass)((InternalMethod)method.Entity).DeclaringType, method, new Dictionary<string, ITypedEntity>(), new List<IType>());
			foreach (var parameter in method.Parameters)
				_scope[parameter.Name] = (ITypedEntity)parameter.Entity;
			BindBlock(method.Body);
			if (method.ReturnType == null)
			{
				var returned = _returned.Distinct().ToArray();
				// Two or more distinct returned types give object here. Boo looks for their most
				// general common type instead.
				var type = returned.Length == 0 ? Ext(typeof(void)) : returned.Length == 1 ? returned[0] : Ext(typeof(object));
				((InternalMethod)method.Entity).Type = type;
				method.ReturnType = new SimpleTypeReference { Name = type.FullName, LexicalInfo = method.LexicalInfo, Entity = type };
			}
			(_class, _method, _scope, _returned) = outer;
		}

		IType BindType(TypeReference reference)
		{
			IType type = null;
			switch (reference)
			{
				case GenericTypeReference generic:
					var arguments = generic.GenericArguments.Select(BindType).ToArray();
					var definition = _names.ResolveType(generic.Name, arguments.Length);
					if (definition != null)
						type = Construct(definition, arguments);
					break;
				case SimpleTypeReference simple:
					type = _names.ResolveType(simple.Name);
					break;
				case ArrayTypeReference array:
					var element = BindType(array.ElementType);
					type = element is ExternalType external && external.ActualType != typeof(void) ? Ext(external.ActualType.MakeArrayType()) : Error.Default;
					break;
			}
			if (type == null)
			{
				Report("BCE0018", reference, "The name '" + reference + "' does not denote a valid type ('not found').");
				type = Error.Default;
			}
			reference.Entity = type;
			return type;
		}

		static IType Construct(IType definition, IType[] arguments)
		{
			if (definition is ExternalType external && arguments.All(a => a is ExternalType))
			{
				try
				{
					return Ext(external.ActualType.MakeGenericType(arguments.Select(a => ((ExternalType)a).ActualType).ToArray()));
				}
				catch (ArgumentException)
				{
				}
			}
			return new GenericConstructedType(definition, arguments);
		}

		void BindBlock(Block block)
		{
			for (var i = 0; i < block.Statements.Count; i++)
			{
				var statement = BindStatement(block.Statements[i]);
				if (statement == null)
					block.Statements.RemoveAt(i--);
				else if (statement != block.Statements[i])
					block.Statements[i] = statement;
			}
		}

		Statement BindStatement(Statement statement)
		{
			switch (statement)
			{
				case ExpressionStatement s:
					s.Expression = Bind(s.Expression);
					break;
				case ReturnStatement s when s.Expression != null:
					s.Expression = Bind(s.Expression);
					_returned.Add(s.Expression.ExpressionType ?? Error.Default);
					break;
				case IfStatement s:
					s.Condition = Bind(s.Condition);
					BindBlock(s.TrueBlock);
					if (s.FalseBlock != null)
						BindBlock(s.FalseBlock);
					break;
				case ForStatement s:
					s.Iterator = Bind(s.Iterator);
					var elementType = ItemType(s.Iterator.ExpressionType, true);
					foreach (var declaration in s.Declarations)
						declaration.Entity = _scope.TryGetValue(declaration.Name, out var known) ? known : DeclareLocal(declaration, elementType, false);
					BindBlock(s.Block);
					break;
				case Block s:
					BindBlock(s);
					break;
				case DeclarationStatement s:
					var declared = s.Declaration;
					declared.Entity = DeclareLocal(declared, BindType(declared.Type), true);
					if (s.Initializer == null)
						return null;
					var assign = new BinaryExpression { Left = new ReferenceExpression(declared.LexicalInfo, declared.Name), Right = s.Initializer, LexicalInfo = s.AssignLexicalInfo };
					return new ExpressionStatement { Expression = Bind(assign), LexicalInfo = assign.LexicalInfo };
			}
			return statement;
		}

		InternalLocal DeclareLocal(Node declaration, IType type, bool isExplicit)
		{
			var name = declaration is Declaration d ? d.Name : ((ReferenceExpression)declaration).Name;
			var local = new InternalLocal(name, type ?? Ext(typeof(object)), isExplicit, isExplicit ? (Declaration)declaration : null);
			_scope[name] = local;
			_method?.Locals.Add(new Local { Name = name, LexicalInfo = declaration.LexicalInfo, Entity = local });
			return local;
		}


		Expression Bind(Expression expression, bool asTarget = false)
		{
			switch (expression)
			{
				case MemberReferenceExpression e:
					return BindMember(e, asTarget);
				case ReferenceExpression e:
					return BindName(e, asTarget);
				case GenericReferenceExpression e:
					return BindGeneric(e);
				case MethodInvocationExpression e:
					return BindInvocation(e);
				case BinaryExpression e:
					return BindBinary(e);
				case SlicingExpression e:
					e.Target = Bind(e.Target);
					e.Index = Bind(e.Index);
					e.ExpressionType = ItemType(e.Target.ExpressionType, false);
					break;
				case CastExpression e:
					e.Target = Bind(e.Target);
					e.ExpressionType = BindType(e.Type);
					break;
				case TryCastExpression e:
					e.Target = Bind(e.Target);
					e.ExpressionType = BindType(e.Type);
					break;
				case TypeofExpression e:
					BindType(e.Type);
					e.ExpressionType = Ext(typeof(Type));
					break;
				case SelfLiteralExpression e:
					e.Entity = _method?.Entity;
					e.ExpressionType = _class;
					break;
				case ListLiteralExpression e:
					for (var i = 0; i < e.Items.Count; i++)
						e.Items[i] = Bind(e.Items[i]);
					// List literals are typed IList here. Boo types them as its own Boo.Lang.List.
					e.ExpressionType = Ext(typeof(System.Collections.IList));
					break;
				case IntegerLiteralExpression e:
					e.ExpressionType = Ext(e.Value < int.MinValue || e.Value > int.MaxValue ? typeof(long) : typeof(int));
					break;
				// Literals that override no ValueObject (char, timespan, regex, hash and array
				// literals) fall to string here, and array items stay unbound. Boo gives them
				// char, TimeSpan, Regex, Boo.Lang.Hash and an array type.
				case LiteralExpression e:
					e.ExpressionType = Ext(e is NullLiteralExpression ? typeof(object) : e.ValueObject?.GetType() ?? typeof(string));
					break;
			}
			return expression;
		}

		Expression TypeName(ReferenceExpression node, IType type, bool asTarget)
		{
			node.Entity = type;
			node.ExpressionType = asTarget ? type : Ext(typeof(Type));
			return node;
		}

		// A local or parameter, a member (rewritten as self.name or Type.name at the name), a type, a namespace.
		Expression BindName(ReferenceExpression node, bool asTarget)
		{
			if (_scope.TryGetValue(node.Name, out var local))
			{
				node.Entity = local;
				node.ExpressionType = local.Type;
				return node;
			}
			var members = LookupMembers(_class, node.Name);
			if (members.Length > 0 && !(members[0] is IType))
			{
				var owner = ((IMember)members[0]).DeclaringType;
				var reference = new MemberReferenceExpression { Name = node.Name, LexicalInfo = node.LexicalInfo };
				reference.Target = ((IMember)members[0]).IsStatic
					? new ReferenceExpression(node.LexicalInfo, owner.Name) { Entity = owner, ExpressionType = owner }
					: new SelfLiteralExpression { LexicalInfo = node.LexicalInfo, Entity = _method?.Entity, ExpressionType = _class };
				SetMember(reference, members);
				return reference;
			}
			var type = members.Length > 0 ? (IType)members[0] : _names.ResolveType(node.Name);
			if (type != null)
				return TypeName(node, type, asTarget);
			if (_names.IsNamespace(node.Name))
				node.Entity = new NamespaceEntity(node.Name);
			else
				Report("BCE0005", node, "Unknown identifier: '" + node.Name + "'.");
			return node;
		}

		Expression BindMember(MemberReferenceExpression node, bool asTarget)
		{
			node.Target = Bind(node.Target, true);
			var target = node.Target;
			if (target.Entity is NamespaceEntity ns)
			{
				var fullName = ns.FullName + "." + node.Name;
				var type = _names.ResolveType(fullName);
				if (type != null)
					return TypeName(node, type, asTarget);
				if (_names.IsNamespace(fullName))
					node.Entity = new NamespaceEntity(fullName);
				else
					Report("BCE0019", node, "'" + node.Name + "' is not a member of '" + ns.FullName + "'.");
				return node;
			}
			var owner = target.Entity as IType ?? target.ExpressionType;
			if (owner == null || owner is Error)
				return node;
			var members = LookupMembers(owner, node.Name);
			if (members.Length == 0)
				members = _names.ResolveExtensionMethods(node.Name).Where(method => Score(method.GetParameters()[0].Type, target) >= 0).ToArray();
			if (members.Length == 0)
				Report("BCE0019", node, "'" + node.Name + "' is not a member of '" + owner.FullName + "'.");
			else if (members[0] is IType nested)
				return TypeName(node, nested, asTarget);
			else
				SetMember(node, members);
			return node;
		}

		static void SetMember(ReferenceExpression node, IEntity[] members)
		{
			node.Entity = members.Length == 1 ? members[0] : new Ambiguous(members);
			node.ExpressionType = (node.Entity as ITypedEntity)?.Type;
		}

		// One field, property or nested type (the most derived), or every method of that name.
		static IEntity[] LookupMembers(IType type, string name)
		{
			var found = new List<IEntity>();
			var seen = new HashSet<IType>();
			for (var t = type; t != null && seen.Add(t); t = t.BaseType)
			{
				if (t is AbstractInternalType internalType)
				{
					found.AddRange(internalType.TypeDefinition.Members.Where(m => m.Name == name && m.Entity != null).Select(m => m.Entity));
				}
				else if (t is ExternalType external)
				{
					var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
					found.AddRange(external.ActualType.GetMember(name, flags).Select(ReflectionCache.ForMember).Where(e => e != null));
					break;
				}
			}
			var single = found.FirstOrDefault(e => !(e is IMethod));
			return single != null ? new[] { single } : found.ToArray();
		}

		static int GenericArity(IMethod method) =>
			(method as ExternalMethod)?.MethodInfo is MethodInfo info && info.IsGenericMethodDefinition ? info.GetGenericArguments().Length : 0;

		Expression BindGeneric(GenericReferenceExpression node)
		{
			var arguments = node.GenericArguments.Select(BindType).ToArray();
			node.Target = Bind(node.Target, true);
			var entity = node.Target.Entity;
			var candidates = (entity is Ambiguous ambiguous ? ambiguous.Entities : new[] { entity })
				.OfType<IMethod>()
				.Where(m => GenericArity(m) == arguments.Length)
				.ToArray();
			if (candidates.Length == 0)
				return node;
			var method = (ExternalMethod)candidates[0];
			node.Entity = new GenericConstructedMethod(method, arguments);
			if (arguments.All(a => a is ExternalType))
			{
				try
				{
					node.Entity = ReflectionCache.ForMember(((MethodInfo)method.MethodInfo).MakeGenericMethod(arguments.Select(a => ((ExternalType)a).ActualType).ToArray()));
				}
				catch (ArgumentException)
				{
				}
			}
			node.ExpressionType = ((IMethod)node.Entity).ReturnType;
			return node;
		}

		Expression BindInvocation(MethodInvocationExpression node)
		{
			for (var i = 0; i < node.Arguments.Count; i++)
				node.Arguments[i] = Bind(node.Arguments[i]);
			node.Target = Bind(node.Target, true);
			var target = node.Target;
			if (target.Entity is IType type)
			{
				if (type is ExternalType external)
				{
					if (external.IsValueType && node.Arguments.Count == 0)
						return ValueTypeInstantiation(node, external);
					var constructor = ChooseOverload(external.ActualType.GetConstructors().Select(c => (IMethod)ReflectionCache.ForMember(c)), node.Arguments);
					if (constructor != null && !(target is GenericReferenceExpression))
						target.Entity = constructor;
				}
				target.ExpressionType = type;
				node.ExpressionType = type;
			}
			else if (target is GenericReferenceExpression)
			{
				node.ExpressionType = target.ExpressionType;
			}
			else if (target.Entity is IMethod || target.Entity is Ambiguous)
			{
				var candidates = target.Entity is Ambiguous ambiguous ? ambiguous.Entities.OfType<IMethod>().ToArray() : new[] { (IMethod)target.Entity };
				var method = ChooseOverload(candidates, node.Arguments, target);
				if (method == null)
				{
					Report("BCE0017", target, "The best overload for the method '" + target.Entity.FullName + "' is not compatible with the argument list '(" +
						string.Join(", ", node.Arguments.Select(a => a.ExpressionType?.FullName ?? "?")) + ")'.");
				}
				if (method is InternalMethod own)
					BindBody((Method)own.Node);
				target.Entity = method;
				target.ExpressionType = node.ExpressionType = method?.ReturnType;
			}
			return node;
		}

		// Vector3() becomes @(__initobj__($temp), $temp): eval at the '(', the rest at the type name.
		static Expression ValueTypeInstantiation(MethodInvocationExpression node, ExternalType type)
		{
			var temp = new InternalLocal("$temp", type, false, null);
			var nameInfo = node.Target.LexicalInfo;
			var init = new MethodInvocationExpression { Target = new ReferenceExpression(nameInfo, "__initobj__") { Entity = BuiltinFunction.InitValueType }, LexicalInfo = node.LexicalInfo };
			init.Arguments.Add(new ReferenceExpression(nameInfo, "$temp") { Entity = temp, ExpressionType = type });
			var eval = new MethodInvocationExpression { Target = new ReferenceExpression(node.LexicalInfo, "__eval__") { Entity = BuiltinFunction.Eval }, LexicalInfo = node.LexicalInfo, ExpressionType = type };
			eval.Arguments.Add(init);
			eval.Arguments.Add(new ReferenceExpression(nameInfo, "$temp") { Entity = temp, ExpressionType = type });
			return eval;
		}

		// By count, then exact > assignable > numeric conversion; generic definitions need [of T].
		// An extension method called on an instance takes the arguments after its first parameter.
		static IMethod ChooseOverload(IEnumerable<IMethod> candidates, ExpressionCollection arguments, Expression target = null)
		{
			IMethod best = null;
			var bestScore = -1;
			var onInstance = target is MemberReferenceExpression reference && !(reference.Target.Entity is IType);
			foreach (var candidate in candidates)
			{
				var parameters = candidate.GetParameters();
				if (onInstance && candidate is ExternalMethod external && external.MethodInfo.IsDefined(typeof(ExtensionAttribute), false))
					parameters = parameters.Skip(1).ToArray();
				if (GenericArity(candidate) > 0 || parameters.Length != arguments.Count)
					continue;
				var score = 0;
				for (var i = 0; i < parameters.Length && score >= 0; i++)
				{
					var argumentScore = Score(parameters[i].Type, arguments[i]);
					score = argumentScore < 0 ? -1 : score + argumentScore;
				}
				if (score > bestScore)
				{
					best = candidate;
					bestScore = score;
				}
			}
			return best;
		}

		static int Score(IType parameter, Expression argument)
		{
			var type = argument.ExpressionType;
			if (argument is NullLiteralExpression)
				return parameter.IsValueType ? -1 : 1;
			if (type == null || type is Error || parameter is Error)
				return 1;
			if (type == parameter)
				return 3;
			var parameterType = (parameter as ExternalType)?.ActualType;
			for (var t = type; t != null; t = t.BaseType)
			{
				if (t == parameter || t is ExternalType e && parameterType != null && (parameterType.IsAssignableFrom(e.ActualType) || parameterType.IsGenericParameter))
					return 2;
			}
			return type is ExternalType argumentType && parameterType != null && Primitives.IsNumeric(parameterType) && Primitives.IsNumeric(argumentType.ActualType) ? 1 : -1;
		}

		Expression BindBinary(BinaryExpression node)
		{
			if (node.Operator == BinaryOperatorType.Assign)
			{
				node.Right = Bind(node.Right);
				var name = node.Left as ReferenceExpression;
				if (name != null && name.GetType() == typeof(ReferenceExpression) && _method != null && !_scope.ContainsKey(name.Name)
					&& LookupMembers(_class, name.Name).Length == 0 && _names.ResolveType(name.Name) == null)
				{
					var local = DeclareLocal(name, node.Right.ExpressionType is Error ? null : node.Right.ExpressionType, false);
					name.Entity = local;
					name.ExpressionType = local.Type;
				}
				else
				{
					node.Left = Bind(node.Left);
				}
				node.ExpressionType = node.Left.ExpressionType;
				return node;
			}
			node.Left = Bind(node.Left);
			node.Right = Bind(node.Right);
			var isString = node.Right.ExpressionType?.FullName == "string" && node.Operator == BinaryOperatorType.Addition;
			node.ExpressionType = node.Operator >= BinaryOperatorType.Equality ? Ext(typeof(bool)) : isString ? node.Right.ExpressionType : node.Left.ExpressionType;
			return node;
		}

		// Element type when iterated (IEnumerable<T>) or sliced (indexer); object otherwise.
		static IType ItemType(IType type, bool iterated)
		{
			if (type == null || type.IsArray)
				return type?.ElementType;
			var actual = (type as ExternalType)?.ActualType ?? typeof(object);
			if (actual == typeof(string))
				return Ext(typeof(char));
			var enumerable = actual.GetInterfaces().Append(actual).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			var indexer = actual.GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
			return Ext((iterated ? enumerable?.GetGenericArguments()[0] : indexer?.PropertyType) ?? typeof(object));
		}

	}
}
