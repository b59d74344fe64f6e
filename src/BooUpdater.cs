/*
 * Updates script sources in two phases. It first compiles the non-blank inputs with a reduced Boo
 * pipeline that does not stop on errors, which yields a bound AST, fixes its source locations and
 * logs compiler errors. It then runs the updating visitors that the configuration enables over
 * that compile unit and applies the edits gathered in the context's collector to the sources. The
 * compiler is kept in the _compiler field: it is created first, and the parameter and pipeline
 * setup then write into it, so that order must hold. The static UpdatingUnityScript flag is shared
 * by all instances.
 */
using System.Collections.Generic;
using System.Linq;
using Boo.Lang.Compiler;
using Boo.Lang.Compiler.IO;
using Boo.Lang.Compiler.Pipelines;
using Boo.Lang.Compiler.Steps;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.Util;

namespace BooUpdater
{
	public class BooUpdater : APIUpdaterBase
	{
		protected BooCompiler _compiler;

		protected System.Reflection.Assembly[] LoadAssembliesToReference(IEnumerable<string> references)
		{
			return references.CollectAssemblyReferencesAndDependencies().Select(System.Reflection.Assembly.LoadFrom).ToArray();
		}

		public BooUpdater(ConfigurationProvider configurationProvider)
			: base(configurationProvider)
		{
		}

		protected override IEnumerable<SourceFile> RunUpdater(SourceFile[] inputs, UpdaterParameters parameters)
		{
			// Blank inputs are neither compiled nor passed to ApplyOn.
			var sources = inputs.Where(source => !string.IsNullOrWhiteSpace(source.Contents)).ToArray();

			var context = CompileScripts(sources, parameters);

			// The flag is derived from the runtime class name, so a subclass whose name lacks
			// "BooUpdater" turns it on; it is static, so the last run decides it for every
			// instance.
			UpdatingUnityScript = !GetType().Name.Contains("BooUpdater");

			var steps = CreatePipeline(context);
			foreach (var step in steps)
			{
				if (StepCannotRunWithMembersNotFoundErrors(step))
				{
					continue;
				}
				step.Visit(context.CompileUnit);
				// The flag accumulates with OR, so once any step asks for another pass it stays
				// set for the rest of this run and can cause a later MethodRetargeter to be
				// skipped.
				RequiresMorePasses |= step.RequiresMorePasses;
			}

			return context.Collector.ApplyOn(sources);
		}

		internal BooCompiler CreateAndInitializeCompiler(BooUpdateContext context, IEnumerable<SourceFile> inputs, UpdaterParameters parameters)
		{
			// The parameter and pipeline setup both dereference _compiler, so it must be assigned
			// first.
			_compiler = CreateCompiler();
			SetupCompilerParameters(context, parameters);
			SetupCompilerPipeline();
			foreach (var input in inputs)
			{
				_compiler.Parameters.Input.Add(new StringInput(input.FileName, input.Contents));
			}

			return _compiler;
		}

		BooUpdateContext CompileScripts(IEnumerable<SourceFile> inputs, UpdaterParameters parameters)
		{
			var context = new BooUpdateContext(Configuration, TabSize, GetLanguageTraits())
			{
				Listener = new ConsoleUpdateListener(loggingLevel: LogLevel.Verbose, loggingPrefix: "Script Updater")
			};

			CreateAndInitializeCompiler(context, inputs, parameters);

			var result = _compiler.Run();
			FixParsedSourceLocations(inputs, context.Listener, result);
			ReportCompilerErrors(result, context);
			context.CompileUnit = result.CompileUnit;
			return context;
		}

		protected virtual BooBasedLanguageTraits GetLanguageTraits()
		{
			return BooBasedLanguageTraits.Instance;
		}

		internal static bool UpdatingUnityScript = false;
		/// <summary>
		/// Under UnityScript updating, a MethodRetargeter is skipped once an earlier step has
		/// requested another pass, and is left for that later pass.
		/// </summary>
		private bool StepCannotRunWithMembersNotFoundErrors(ReplacingAstVisitor step)
		{
			return UpdatingUnityScript && step is MethodRetargeter && RequiresMorePasses;
		}

		static void ReportCompilerErrors(CompilerContext result, BooUpdateContext context)
		{
			// Errors whose message contains "(UnityUpgradable)" are not reported; the summary
			// warning names only the file of the first remaining error.
			var errors = result.Errors.Where(err => !err.Message.Contains("(UnityUpgradable)"));
			if (!errors.Any()) return;

			context.Listener.Log(LogLevel.Warning, "Script '{0}' has compiler errors. This may cause some updates to not be applied as expected.",
				errors.First().LexicalInfo.FullPath);

			foreach (var err in errors)
			{
				context.Listener.Log(LogLevel.Warning, err.ToString().NormalizeForStringFormat());
			}
		}

		protected virtual bool FixExpressionStatements => false;
		protected virtual int TabSize => 4;

		protected virtual ReplacingAstVisitor[] PostProcessPipeline(ReplacingAstVisitor[] pipeline, BooUpdateContext context)
		{
			return pipeline;
		}

		protected virtual void SetupCompilerPipeline()
		{
			// Compilation continues past errors so binding still produces entities; several
			// transforming and checking steps are removed, and the resolver step is appended so
			// that it runs last.
			var pipeline = new Compile();
			pipeline.BreakOnErrors = false;
			pipeline.Remove(typeof(ConstantFolding));
			pipeline.Remove(typeof(ExpandPropertiesAndEvents));
			pipeline.Remove(typeof(CheckNeverUsedMembers));
			pipeline.Remove(typeof(ExpandVarArgsMethodInvocations));
			pipeline.Remove(typeof(InjectCallableConversions));
			pipeline.Remove(typeof(StricterErrorChecking));
			pipeline.Remove(typeof(Boo.Lang.Compiler.Steps.RemoveDeadCode));
			pipeline.Remove(typeof(OptimizeIterationStatements));
			pipeline.Remove(typeof(ProcessGenerators));
			pipeline.Remove(typeof(NormalizeIterationStatements));

			pipeline.Add(new AddGetComponentArgumentResolverStep(Configuration));

			_compiler.Parameters.Pipeline = pipeline;
		}

		protected virtual void SetupCompilerParameters(BooUpdateContext context, UpdaterParameters parameters)
		{
			_compiler.Parameters.GenerateInMemory = true;

			// Each define is registered with the value "1".
			foreach (var define in parameters.Defines) _compiler.Parameters.Defines.Add(define, "1");

			// To help with name resolution, because for now we don't support full semantics resolution,
			// we track assemblies that need to be fed for the method 'ResolveQualifiedName'.
			var loadedAssemblies = context.Resolver.Assemblies;

			// Each reference and its dependencies are loaded and fed both to the compiler and to
			// the context resolver's assembly list.
			foreach (var assembly in LoadAssembliesToReference(parameters.References))
			{
				_compiler.Parameters.References.Add(assembly);
				loadedAssemblies.Add(assembly);
			}
		}


		protected virtual BooCompiler CreateCompiler()
		{
			return new BooCompiler();
		}

		protected virtual IEnumerable<ReplacingAstVisitor> UpdatingPipeline(BooUpdateContext context)
		{
			// Each visitor is created only when its configuration section is non-empty, and
			// visitors run in this fixed order.
			if (Configuration.MoveToNamespace.Any())
				yield return new NamespaceChanger(context);

			if (Configuration.PropertiesToReplace.Any())
				yield return new DepricatedComponentPropertyGetterReplacer(context);

			if (Configuration.MemberReferencesToReplace.Any())
				yield return new MemberReferenceReplacer(context);

			if (Configuration.MethodRetargets.Any())
				yield return new MethodRetargeter(context);

			if (Configuration.TypesToReplace.Any())
				yield return new TypeReferenceReplacer(context);

			if (Configuration.StringBasedMethodsToReplace.Any())
				yield return new StringBasedAddComponentReplacer(context);

			if (Configuration.MemberReferencesToRemove.Any())
				yield return new MemberReferenceRemover(context);

			if (Configuration.MethodSignatureChanges.Any())
				yield return new MethodSignatureChanger(context);
		}

		void FixParsedSourceLocations(IEnumerable<SourceFile> inputs, IAPIUpdaterListener listener, CompilerContext result)
		{
			// Duplicate file names make ToDictionary throw.
			var sources = inputs.ToDictionary(input => input.FileName);
			result.CompileUnit.Accept(NewParsedSourceLocationFixer(listener, sources));
		}

		protected virtual FixParsedSourceLocations NewParsedSourceLocationFixer(IAPIUpdaterListener listener, Dictionary<string, SourceFile> sources)
		{
			return new FixParsedSourceLocations(TabSize, sources, listener);
		}

		IEnumerable<ReplacingAstVisitor> CreatePipeline(BooUpdateContext context)
		{
			// The lazy sequence is materialized before the override hook receives it.
			return PostProcessPipeline(UpdatingPipeline(context).ToArray(), context);
		}

	}
}
