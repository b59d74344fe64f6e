/*
 * Rewrites member references to external APIs according to configured replacement entries,
 * recording edits in UpdateCollector. A directly resolved member is matched against the
 * configuration. An ambiguous member under a generic reference falls back first to the generic
 * reference's entity and then to its generic definition. A matched entry either renames just the
 * member, possibly adding an import, or replaces the receiver-and-member text with a qualified
 * reference. ConfigFor and ApplyReplacement are virtual so subclasses can choose entries and
 * rewrite differently.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.Ast.Visitors;
using Boo.Lang.Compiler.TypeSystem;
using Boo.Lang.Compiler.TypeSystem.Generics;
using APIUpdater.Framework.Util;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;

namespace BooUpdater
{
	internal class MemberReferenceReplacer : ReplacingAstVisitor
	{
		public MemberReferenceReplacer(BooUpdateContext context)
			: base(context)
		{
		}

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			base.OnMemberReferenceExpression(node);
			if (ReplaceMemberReference(node, node.Entity))
				return;
			// The fallbacks run only when the entity is not external, because
			// ReplaceMemberReference returns true for an external entity even when no entry
			// matches.
			var genericRef = node.ParentNode as GenericReferenceExpression;
			if (genericRef == null || !node.Entity.IsAmbiguous())
				return;
			//ambiguous entity could be a failed generic method instantiation
			if (ReplaceMemberReference(node, genericRef.Entity))
				return;
			var unresolved = genericRef.Entity as GenericConstructedMethod;
			if (unresolved == null)
				return;
			if (!ReplaceMemberReference(node, unresolved.GenericDefinition))
			{
				Context.Listener.Log(LogLevel.Error, "Type ({0}) of MemberReferenceExpression '{1}' not an IExternalEntity (this is not supported).", unresolved.GenericDefinition.GetType().Name, node);
			}
		}

		private bool ReplaceMemberReference(MemberReferenceExpression node, IEntity entity)
		{
			var externalEntity = entity as IExternalEntity;
			if (externalEntity == null)
				return false;
			var replacement = ConfigFor(externalEntity.AsReferenceSpec());
			if (replacement == null)
				return true;

			RequiresMorePasses |= replacement.ForceUpdateRound;
			string namespaceToImport;
			if (IsSimpleNameReplacement(node, replacement, out namespaceToImport))
			{
				var newName = SimpleNameReplacementFor(node, replacement);
				var nodeRange = SourceRangeFor(node, replacement);
				UpdateCollector.Replace(nodeRange, newName, node.LexicalInfo);
				InsertImportNamespaceIfRequired(node, namespaceToImport);
			}
			else
				ApplyReplacement(node, replacement);
			return true;
		}

		private void InsertImportNamespaceIfRequired(Node nodeToReplace, string namespaceToImport)
		{
			if(string.IsNullOrWhiteSpace(namespaceToImport))
				return;
			// Recording the namespace in Imports lets later extension replacements in the same run
			// see it and skip a second import.
			Imports.Add(namespaceToImport);
			var node = nodeToReplace.FindParent<Module>();
			UpdateCollector.Insert(node.SourcePosition(), "import " + namespaceToImport + Context.LanguageTraits.ImportSeparator, node.LexicalInfo);
		}

		/// <summary>
		/// When a method is replaced by a property and is used as a call target, the range runs to
		/// the invocation's end, so the parentheses and arguments are replaced as well.
		/// </summary>
		private APIUpdater.Framework.Core.Replacements.SourceRange SourceRangeFor(MemberReferenceExpression expression, MemberReferenceReplacementConfig replacement)
		{
			var invocation = expression.FindParent<MethodInvocationExpression>();
			if (IsMethodBeingReplacedWithProperty(expression, replacement, invocation))
				return new APIUpdater.Framework.Core.Replacements.SourceRange(expression.LexicalInfo.SourcePosition(), invocation.EndSourceLocation.SourcePosition());
			return expression.SourceRange();
		}

		private static bool IsMethodBeingReplacedWithProperty(MemberReferenceExpression expression, MemberReferenceReplacementConfig replacement, MethodInvocationExpression invocation)
		{
			return !replacement.Target.IsMethod && invocation != null && invocation.Target == expression;
		}

		/// <summary>
		/// A member counts as a simple rename in four cases. The target is an applicable extension
		/// method, or the entry itself is a simple name replacement. The receiver's type may also
		/// derive from the new declaring type, or the old declaring type may itself be replaced by
		/// exactly that new type.
		/// </summary>
		private bool IsSimpleNameReplacement(MemberReferenceExpression original, MemberReferenceReplacementConfig replacement, out string namespaceToImport)
		{
			if (IsExtensionMethodReplacement(original, replacement))
			{
				namespaceToImport = Imports.Any(u => u == replacement.Target.DeclaringType.Namespace) ? null : replacement.Target.DeclaringType.Namespace;
				return true;
			}
			namespaceToImport = null;
			if (replacement.IsSimpleNameReplacement() || original.Target.ExpressionType.IsSubTypeOf(replacement.Target.DeclaringType))
				return true;
			// SingleOrDefault throws if several type replacements match the old declaring type.
			var containingTypeUpdate = Configuration.TypesToReplace.SingleOrDefault(t => replacement.Source.DeclaringType.Matches(t.Source));
			return containingTypeUpdate != null && replacement.Target.DeclaringType.Matches(containingTypeUpdate.Target);
		}

		private static string SimpleNameReplacementFor(MemberReferenceExpression node, MemberReferenceReplacementConfig replacement)
		{
			// A property replaced by a method gains parentheses, so Count to GetCount gives
			// GetCount(); a wildcard target member name keeps the original name.
			var parensIfMethod = node.Entity is IProperty && replacement.Target.IsMethod ? "()" : string.Empty;
			var memberName = replacement.Target.IsWildcard(MemberReferenceSpec.ReferenceSubcomponent.MemberName) ? node.Name : replacement.Target.MemberName;
			return memberName + parensIfMethod;
		}

		/// <summary>
		/// True only when the target names a public static method on a resolvable type that has
		/// matching parameters and the extension attribute, and whose first parameter type matches
		/// the receiver's type.
		/// </summary>
		private bool IsExtensionMethodReplacement(MemberReferenceExpression node, MemberReferenceReplacementConfig replacement)
		{
			if (!replacement.Target.IsMethod)
				return false;
			if (string.IsNullOrWhiteSpace(replacement.Target.DeclaringType.EntityName))
				return false;
			var type = Context.Resolver.ResolveType(replacement.Target.DeclaringType.FullyQualifiedName);
			if (type == null)
			{
				return false;
			}
			// SingleOrDefault throws if more than one overload has this name and these parameters.
			var method = type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).SingleOrDefault(m => m.Name == replacement.Target.MemberName && ParametersMatch(m, replacement.Target));
			if(method == null || !method.GetCustomAttributes(false).OfType<System.Runtime.CompilerServices.ExtensionAttribute>().Any())
				return false;
			var firstParameterType = replacement.Target.ParameterTypes.ElementAt(0);
			// Casts the receiver's entity to ITypedEntity, so a receiver without a typed entity
			// throws here.
			return ((ITypedEntity)node.Target.Entity).Type.FullName.ParseType().Matches(firstParameterType);
		}

		private bool ParametersMatch(System.Reflection.MethodInfo method, MemberReferenceSpec target)
		{
			var realParameters = method.GetParameters().ToArray();
			if(realParameters.Length != target.ParameterTypes.Count())
				return false;
			for (int i = 0; i < realParameters.Length; i++)
			{
				var expectedParameter = target.ParameterTypes.ElementAt(i);
				// Assembly details are compared only when the expected parameter names a defining
				// assembly.
				if (!expectedParameter.Matches(realParameters[i].AsTypeReferenceSpec(!string.IsNullOrWhiteSpace(expectedParameter.DefiningAssembly))))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces the text from the receiver's root reference through the member with the
		/// qualified new type and member name, so the receiver text is dropped.
		/// </summary>
		protected virtual void ApplyReplacement(MemberReferenceExpression node, MemberReferenceReplacementConfig replacement)
		{
			var memberName = replacement.Target.MemberName.NonWildcardOrDefault(node.Name);
			var ilName = replacement.Target.DeclaringType.TypeQualifiedName.ILToSourceCodeName();
			var updatedReferenceExpression = ilName.QualifyAsRequired(replacement.Target.DeclaringType, Imports, Context.CompileUnit) + "." + memberName;
			var extractor = new RootReferenceExtractor();
			node.Target.Accept(extractor);
			if (IsExplicitMethodInvocation(node.ParentNode))
			{
				if (node.ContainsAnnotation(BooUpdaterAnnotations.SourceLocationFixFailure))
					return;
				// When a method becomes a property, the whole invocation is the replaced node, so
				// its parentheses and arguments go as well.
				var actualReplacedNode = replacement.Source.IsMethod && !replacement.Target.IsMethod ? node.ParentNode : node;
				UpdateCollector.Replace(extractor.Root.LexicalInfo.SourceRangeWithLength(actualReplacedNode.EndSourceLocation.Column-extractor.LexicalInfo.Column), updatedReferenceExpression, extractor.LexicalInfo);
			}
			else
			{
				// The length is the member column minus the root column plus the name length minus
				// one: a root at 5, a member at 9 and the name Foo give 6.
				UpdateCollector.Replace(extractor.Root.LexicalInfo.SourceRangeWithLength(node.LexicalInfo.Column - extractor.LexicalInfo.Column + node.Name.Length - 1), updatedReferenceExpression, extractor.LexicalInfo);
			}
		}

		protected virtual MemberReferenceReplacementConfig ConfigFor(MemberReferenceSpec memberReference)
		{
			return Configuration.MemberReferencesToReplace.FindMatch(memberReference);
		}

		private bool IsExplicitMethodInvocation(Node node)
		{
			var invocation = node as MethodInvocationExpression;
			if (invocation == null)
				return false;
			return invocation.Target is MemberReferenceExpression || invocation.Target.Entity.EntityType == EntityType.Event;
		}
	}
}
