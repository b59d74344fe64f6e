/*
 * Base for visitors that queue source edits. It holds the shared BooUpdateContext and exposes that
 * context's collector and configuration. On entering a module it gathers the module's import
 * namespaces into Imports. ResolveExpression returns the expression's entity only when it has the
 * requested kind, and otherwise reports the failure through ResolutionFailureLogger.
 */
using System.Collections.Generic;
using APIUpdater.Framework;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
	public abstract class ReplacingAstVisitor : DepthFirstVisitor
	{
		public IUpdateCollector<LexicalInfo> UpdateCollector
		{
			get { return Context.Collector; }
		}

		protected ReplacingAstVisitor(BooUpdateContext context)
		{
			Context = context;
		}

		protected BooUpdateContext Context { get; private set; }

		protected ConfigurationProvider Configuration
		{
			get { return Context.Configuration; }
		}

		/// <summary>
		/// Subclasses set this when a change they made asks for another update round.
		/// </summary>
		public bool RequiresMorePasses { get; set; }
		internal ISet<string> Imports = new HashSet<string>();

		public override bool EnterModule(Module node)
		{
			// Imports are gathered before the module's own nodes are visited.
			node.Accept(new ImportCollector(Imports));
			return true;
		}

		protected T ResolveExpression<T>(Expression expression) where T : class, IEntity
		{
			var resolvedIt = expression.Entity as T;

			// Reported both when the entity is missing and when it has another kind.
			if (resolvedIt == null)
				ReportIfResolutionFailed(expression);

			return resolvedIt;
		}

		protected void Log(string msg, params object[] args)
		{
			// Messages from this helper are logged at Debug level.
			Context.Listener.Log(APIUpdater.Framework.Log.LogLevel.Debug, msg, args);
		}

		private void ReportIfResolutionFailed(Expression expression)
		{
			expression.Accept(new ResolutionFailureLogger(Context));
		}
	}
}
