/*
 * Rewrites references to types that MoveToNamespace configures as moved, replacing their source
 * text with the NamespaceChangeMixin replacement. The walk records in seenNamespaces the
 * namespaces of external types it meets. It records in movedFrom the source namespaces of types
 * rewritten through the name-based path. OnImport removes an import only when its namespace is in
 * movedFrom, is absent from seenNamespaces and is not one UnityScript imports implicitly. Both
 * lists hold only what was visited before that import node. Each rewrite marks the file as changed
 * on the current pass and may request another pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.TypeSystem;
using Boo.Lang.Compiler.TypeSystem.Generics;
using Boo.Lang.Compiler.TypeSystem.Internal;
using Boo.Lang.Compiler.TypeSystem.Reflection;
using Node = Boo.Lang.Compiler.Ast.Node;

namespace BooUpdater
{
	class NamespaceChanger : ReplacingAstVisitor
	{
		/// <summary>
		/// Only filled by the name-based ChangeNamespaceIfNeeded; the member reference path does
		/// not add to it.
		/// </summary>
		IList<string> movedFrom = new List<string>();
		IList<string> seenNamespaces = new List<string>();
		/// <summary>
		/// Imports of these namespaces are never removed.
		/// </summary>
		IList<string> autoImportedByUnityScript = new[] { "UnityEditor", "UnityEngine", "System.Collections" };

		public NamespaceChanger(BooUpdateContext context)
			: base(context)
		{
		}

		public override void OnImport(Import node)
		{
			// An import that some referenced type still needs stays in place.
			if (!movedFrom.Contains(node.Namespace) || seenNamespaces.Contains(node.Namespace) || autoImportedByUnityScript.Contains(node.Namespace))
				return;

			UpdateCollector.Remove(node.SourceRange(), node.LexicalInfo, null);
		}

		public override void OnGenericTypeReference(GenericTypeReference node)
		{
			// A generic reference itself is not rewritten here; its namespaces are only recorded.
			base.OnGenericTypeReference(node);

			CollectReferencedTypesNameSpaces(node.Entity);
		}

		public override void OnSimpleTypeReference(SimpleTypeReference node)
		{
			CollectReferencedTypesNameSpaces(node.Entity);
			ChangeNamespaceIfNeeded(node);

			base.OnSimpleTypeReference(node);
		}

		public override void OnLocal(Local node)
		{
			var localEntity = node.Entity as InternalLocal;

			// Throws when a local's entity is not an InternalLocal.
			if (localEntity == null)
				throw new InvalidOperationException(string.Format("Local var declaration in boo/unityscript expects entity to be a local entity (Local={0}, Entity = {1}", node, node.Entity));

			CollectReferencedTypesNameSpaces(node.Entity);

			var locationWithType = (TokenSourceLocation)node[node];
			// When a token location is present, the replaced range for the declared type ends at
			// that location's End instead of the type reference's own end.
			if (localEntity.OriginalDeclaration != null && locationWithType != null)
				ChangeNamespaceIfNeeded(localEntity.OriginalDeclaration.Type, locationWithType.End);

			base.OnLocal(node);
		}

		public override void OnReferenceExpression(ReferenceExpression node)
		{
			CollectReferencedTypesNameSpaces(node.Entity);


			// Only references whose expression type is a type entity are rewritten; others go on
			// with the normal visit. A rewritten node's children are not visited.
			if (node.ExpressionType == null || node.ExpressionType.EntityType != EntityType.Type)
			{
				base.OnReferenceExpression(node);
				return;
			}

			// The extra check always passes here.
			ChangeNamespaceIfNeeded(node, node.Name, node.SourceRange(), mixin => true);
		}

		public override void OnMemberReferenceExpression(MemberReferenceExpression node)
		{
			CollectReferencedTypesNameSpaces(node.Entity);

			// Inside an import the whole dotted name names the type; elsewhere the target before
			// the member does.
			string typeName = node.ParentNode.NodeType == NodeType.Import ? node.ToString() : node.Target.ToString();

			var mixin = new NamespaceChangeMixin(typeName, Context.Configuration.MoveToNamespace.ToList());

			if (mixin.Config == null)
			{
				base.OnMemberReferenceExpression(node);
				return;
			}

			// some times we get here with reference being BMRE (e.g. UnityEngine.Vector3.one) other times
			// Simple (e.g. Vector3.one). We try to find the rootReference from which the source namespace config
			// below is reachable. If not found, it means the original (and non rewritten) code was already invalidd.
			MemberReferenceExpression rootReference = node;
			// This walks down the Target chain until its text equals the configured source. For
			// UnityEngine.Vector3.one with source UnityEngine.Vector3, the node itself fails and
			// its target matches.
			while (rootReference != null && rootReference.ToString() != mixin.Config.Source.ToString())
			{
				rootReference = rootReference.Target as MemberReferenceExpression;
			}

			if (rootReference == null)
			{
				base.OnMemberReferenceExpression(node);
				return;
			}

			// it possibly spans 'multiple structures' as a => foo(bar.(shazam.Cenas))
			Node exprStart = rootReference.FindExpressionRoot();

			// The range starts at the root of the enclosing expression. The base visit is skipped,
			// so children of a rewritten reference are not visited.
			ChangeNamespace(rootReference, new SourceRange(exprStart.SourcePosition(), rootReference.EndSourceLocation.SourcePosition()), mixin.Replacement, mixin.Config.ForceUpdateRound);
		}

		private void CollectReferencedTypesNameSpaces(IEntity entity)
		{
			// Entities other than these two kinds, including null, record nothing.
			switch (entity)
			{
				case ExternalType externalType:
					Type type = externalType.ActualType;

					while (type.IsNested) type = type.DeclaringType;

					if (!seenNamespaces.Contains(type.Namespace))
						seenNamespaces.Add(type.Namespace);
					break;
				case GenericConstructedType genericType:
					CollectReferencedTypesNameSpaces(genericType.ConstructedInfo.GenericDefinition);
					break;
			}
		}

		private void ChangeNamespaceIfNeeded(Node node, string typeName, SourceRange rangeToReplace, Func<NamespaceChangeMixin, bool> extraValidation)
		{
			var mixin = new NamespaceChangeMixin(typeName, Context.Configuration.MoveToNamespace.ToList());

			if (mixin.Config == null)
				return;

			// A vetoed change adds nothing to movedFrom.
			if (!extraValidation(mixin))
				return;

			movedFrom.Add(mixin.Config.Source.Namespace);

			ChangeNamespace(node, rangeToReplace, mixin.Replacement, mixin.Config.ForceUpdateRound);
		}

		private void ChangeNamespaceIfNeeded(TypeReference reference, SourceLocation end = null)
		{
			switch (reference)
			{
				// An array's element type is checked with the same end location.
				case ArrayTypeReference arrayTypeReference:
					ChangeNamespaceIfNeeded(arrayTypeReference.ElementType, end);
					break;
				case SimpleTypeReference simpleTypeReference:
					Func<NamespaceChangeMixin, bool> extraValidation =
						mixin =>
						{
							// A name that resolves to something other than a type clashes with the
							// configured name, so the change is logged and skipped.
							if (reference.Entity.EntityType == EntityType.Type)
								return true;
							Context.Listener.Log(APIUpdater.Framework.Log.LogLevel.Normal,
												 "Skipping update because type '{0}' (configured to be moved to '{1}.{0}') clashes with '{2}' in '{3}' ({4}, {5}).",
												 reference.ToString(),
												 mixin.Config.Target,
												 reference.Entity.FullName,
												 reference.LexicalInfo.FileName,
												 reference.LexicalInfo.Line,
												 reference.LexicalInfo.Column);
							return false;
						};
					// Without an explicit end, the range ends where the reference ends.
					end = end ?? reference.EndSourceLocation;
					ChangeNamespaceIfNeeded(reference, simpleTypeReference.Name, new SourceRange(reference.LexicalInfo.SourcePosition(), end.SourcePosition()), extraValidation);
					break;
				default:
					// Other reference kinds are not rewritten; only callable references get a log
					// message.
					LogWarningIfCallableExpression(reference);
					break;
			}

		}

		private void LogWarningIfCallableExpression(Node reference)
		{
			if (!(reference is CallableTypeReference))
				return;

			Declaration parentDeclaration = reference.FindParent<Declaration>();
			// The workaround hint is only given when the reference sits inside a declaration.
			var solution = parentDeclaration == null ? string.Empty : ". A possible workaround it to use type inference instead of explictly declaring the variable type";
			Context.Listener.Log(APIUpdater.Framework.Log.LogLevel.Normal,
								 "Delegate expression '{0}' is not supported in {1}. MoveToNamespace updates may not be applied{2}.",
								 reference,
								 reference.LexicalInfo,
								 solution);
		}

		private void ChangeNamespace(Node node, SourceRange rangeToReplace, string replacement, bool forceUpdateRound)
		{
			UpdateCollector.Replace(rangeToReplace, replacement, node.LexicalInfo, null);
			// OR-ed in, so a later rewrite cannot clear an earlier request for another pass.
			RequiresMorePasses |= forceUpdateRound;
			Context.State |= APIUpdaterState.SourceFileChangedOnCurrentPass;
		}
	}
}
