// Stand-in for the Boo compiler: compiler, parameters, context, errors, pipelines and steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.Steps;
using Boo.Lang.Compiler.TypeSystem;
using Boo.Lang.Environments;

namespace Boo.Lang.Compiler
{
	public interface ICompilerInput
	{
		string Name { get; }
		TextReader Open();
	}

	public interface ICompilerStep
	{
		void Initialize(CompilerContext context);
		void Run();
	}

	public class CompilerParameters
	{
		public IList<ICompilerInput> Input { get; } = new List<ICompilerInput>();
		public IList<System.Reflection.Assembly> References { get; } = new List<System.Reflection.Assembly>();
		public IDictionary<string, string> Defines { get; } = new Dictionary<string, string>();
		public bool GenerateInMemory { get; set; }
		public CompilerPipeline Pipeline { get; set; }
	}

	public class CompilerError
	{
		public CompilerError(string code, LexicalInfo lexicalInfo, string message)
		{
			Code = code;
			LexicalInfo = lexicalInfo ?? LexicalInfo.Empty;
			Message = message;
		}

		public string Code { get; }
		public string Message { get; }
		public LexicalInfo LexicalInfo { get; }
		public override string ToString() => LexicalInfo + ": " + Code + ": " + Message;
	}

	public class CompilerErrorCollection : IEnumerable<CompilerError>
	{
		readonly List<CompilerError> _errors = new List<CompilerError>();

		public int Count => _errors.Count;
		public CompilerError this[int index] => _errors[index];
		public void Add(CompilerError error) => _errors.Add(error);
		public IEnumerator<CompilerError> GetEnumerator() => _errors.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class CompilerContext
	{
		public CompilerContext(CompilerParameters parameters)
		{
			Parameters = parameters;
			Environment = new CompilerEnvironment(this);
		}

		public CompilerParameters Parameters { get; }
		public CompileUnit CompileUnit { get; } = new CompileUnit();
		public CompilerErrorCollection Errors { get; } = new CompilerErrorCollection();
		public CompilerEnvironment Environment { get; }
	}

	public class CompilerPipeline
	{
		readonly List<ICompilerStep> _steps = new List<ICompilerStep>();

		public bool BreakOnErrors { get; set; } = true;

		public CompilerPipeline Add(ICompilerStep step)
		{
			_steps.Add(step);
			return this;
		}

		public CompilerPipeline Remove(Type stepType)
		{
			_steps.RemoveAll(step => step.GetType() == stepType);
			return this;
		}

		public void Run(CompilerContext context)
		{
			foreach (var step in _steps.ToArray())
			{
				var errorsBefore = context.Errors.Count;
				step.Initialize(context);
				step.Run();
				if (BreakOnErrors && context.Errors.Count > errorsBefore)
					break;
			}
		}
	}

	public class BooCompiler
	{
		public CompilerParameters Parameters { get; } = new CompilerParameters();

		/// <summary>
		/// Boo's BooCompiler.Run throws InvalidOperationException when Parameters.Pipeline is null;
		/// this stub instead returns a fresh context with no modules and no errors.
		/// </summary>
		public CompilerContext Run()
		{
			var context = new CompilerContext(Parameters);
			Parameters.Pipeline?.Run(context);
			return context;
		}
	}
}

namespace Boo.Lang.Compiler.IO
{
	public class StringInput : ICompilerInput
	{
		public StringInput(string name, string contents)
		{
			Name = name;
			Contents = contents ?? string.Empty;
		}

		public string Name { get; }
		public string Contents { get; }
		public TextReader Open() => new StringReader(Contents);
	}
}

namespace Boo.Lang.Environments
{
	using Boo.Lang.Compiler;

	// What the steps of one compilation share: the context and the name resolution service.
	public class CompilerEnvironment
	{
		NameResolutionService _nameResolution;

		public CompilerEnvironment(CompilerContext context)
		{
			Context = context;
		}

		public CompilerContext Context { get; }

		public NameResolutionService NameResolutionService =>
			_nameResolution ??= new NameResolutionService(new[] { typeof(object).Assembly }.Concat(Context.Parameters.References));
	}
}

namespace Boo.Lang.Compiler.Pipelines
{
	// Parse, bind, report obsolete use, then the steps that the stand-in leaves empty.
	public class Compile : CompilerPipeline
	{
		public Compile()
		{
			Add(new Parsing());
			Add(new BindAndResolve());
			Add(new CheckObsoleteUse());
			Add(new ConstantFolding());
			Add(new ExpandPropertiesAndEvents());
			Add(new CheckNeverUsedMembers());
			Add(new ExpandVarArgsMethodInvocations());
			Add(new InjectCallableConversions());
			Add(new StricterErrorChecking());
			Add(new RemoveDeadCode());
			Add(new OptimizeIterationStatements());
			Add(new ProcessGenerators());
			Add(new NormalizeIterationStatements());
		}
	}
}

namespace Boo.Lang.Compiler.Steps
{
	public abstract class AbstractCompilerStep : ICompilerStep
	{
		protected CompilerContext Context { get; private set; }
		protected NameResolutionService NameResolutionService => Context.Environment.NameResolutionService;

		public virtual void Initialize(CompilerContext context)
		{
			Context = context;
		}

		public abstract void Run();
	}

	// Walks the bound unit; NameResolutionService resolves bare names through the walked module's imports.
	public abstract class AbstractTransformerCompilerStep : DepthFirstVisitor, ICompilerStep
	{
		protected CompilerContext Context { get; private set; }
		protected NameResolutionService NameResolutionService => Context.Environment.NameResolutionService;

		public virtual void Initialize(CompilerContext context)
		{
			Context = context;
		}

		public virtual void Run() => Visit(Context.CompileUnit);

		public override void OnModule(Module node)
		{
			var previous = NameResolutionService.CurrentModule;
			NameResolutionService.CurrentModule = node;
			base.OnModule(node);
			NameResolutionService.CurrentModule = previous;
		}
	}

	// BCE0144 for each reference to an external type or member that is [Obsolete(..., true)].
	public class CheckObsoleteUse : AbstractTransformerCompilerStep
	{
		public override void OnReferenceExpression(ReferenceExpression node) => Check(node, node.Entity);

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			base.OnMemberReferenceExpression(node);
			Check(node, node.Entity);
		}

		public override void OnGenericReferenceExpression(GenericReferenceExpression node)
		{
			base.OnGenericReferenceExpression(node);
			var method = node.Entity as Boo.Lang.Compiler.TypeSystem.Reflection.ExternalMethod;
			if (node.Target?.Entity.IsAmbiguous() == true)
				Check(node, method?.ConstructedInfo?.GenericDefinition ?? method);
		}

		public override void OnSimpleTypeReference(SimpleTypeReference node) => Check(node, node.Entity);

		public override void OnLocal(Local node)
		{
			var declaration = (node.Entity as Boo.Lang.Compiler.TypeSystem.Internal.InternalLocal)?.OriginalDeclaration;
			Visit(declaration?.Type);
		}

		void Check(Node node, IEntity entity)
		{
			var member = entity is Boo.Lang.Compiler.TypeSystem.Reflection.ExternalType type ? type.ActualType : (entity as IExternalEntity)?.MemberInfo;
			if (member is System.Reflection.ConstructorInfo)
				member = member.DeclaringType;
			var obsolete = member == null ? null : System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ObsoleteAttribute>(member, false);
			if (obsolete == null || !obsolete.IsError)
				return;
			var name = member is Type ? ((Type)member).FullName : member.DeclaringType.Name + "." + member.Name;
			Context.Errors.Add(new CompilerError("BCE0144", node.LexicalInfo, "'" + name + "' is obsolete. " + obsolete.Message));
		}
	}

	// The steps of Boo's pipeline that lower the tree; the stand-in leaves them empty.
	public abstract class EmptyStep : AbstractCompilerStep
	{
		public override void Run()
		{
		}
	}

	/// <summary>
	/// In Boo this step folds constant expressions such as 1 + 2 into one literal; here its Run
	/// does nothing, so such expressions stay as the parser built them.
	/// </summary>
	public class ConstantFolding : EmptyStep
	{
	}

	public class ExpandPropertiesAndEvents : EmptyStep
	{
	}

	public class CheckNeverUsedMembers : EmptyStep
	{
	}

	public class ExpandVarArgsMethodInvocations : EmptyStep
	{
	}

	public class InjectCallableConversions : EmptyStep
	{
	}

	public class StricterErrorChecking : EmptyStep
	{
	}

	public class RemoveDeadCode : EmptyStep
	{
	}

	public class OptimizeIterationStatements : EmptyStep
	{
	}

	public class ProcessGenerators : EmptyStep
	{
	}

	public class NormalizeIterationStatements : EmptyStep
	{
	}
}
