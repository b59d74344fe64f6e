/*
 * Marks single-argument method calls whose argument is a string literal, or a literal field of
 * type string, with the type that string names. It tries three lookups and keeps the first one
 * that succeeds: the string as given, the string prefixed with "UnityEngine.", and then the
 * configured namespace moves. It runs as a compiler step, so it annotates every single-argument
 * call in the pipeline that resolves, not only calls of one method.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using Boo.Lang.Compiler.Ast;
using Boo.Lang.Compiler.Steps;
using Boo.Lang.Compiler.TypeSystem;
using Boo.Lang.Compiler.TypeSystem.Internal;

namespace BooUpdater
{
    public class AddGetComponentArgumentResolverStep : AbstractTransformerCompilerStep
    {
        private readonly IEnumerable<MoveToNamespaceConfig> _moveToNamespace;

        public AddGetComponentArgumentResolverStep(ConfigurationProvider configuration)
        {
            _moveToNamespace = configuration?.MoveToNamespace;
        }

        public override void OnMethodInvocationExpression(MethodInvocationExpression node)
        {
            // The base visit runs first, so nested invocations inside the arguments are annotated
            // before this node is checked.
            base.OnMethodInvocationExpression(node);

            if (node.Arguments.Count != 1) return;

            var arg = node.Arguments.Single();
            string stringValue;
            var strValue = arg as StringLiteralExpression;
            if (strValue == null)
            {
                var field = arg.Entity as InternalField;
                // Non-literal fields, fields of other types and arguments that bind to no field
                // all leave the node unannotated.
                if (field == null || !field.IsLiteral || field.Type.FullName.ToLowerInvariant() != "string")
                    return;

                stringValue = ((StringLiteralExpression)field.StaticValue).Value;
            }
            else
            {
                stringValue = strValue.Value;
            }

            var resolved = base.NameResolutionService.ResolveQualifiedName(stringValue) ??
                            base.NameResolutionService.ResolveQualifiedName("UnityEngine." + stringValue) ??
                            this.TryResolveTypesMovedToDifferentNamespace(stringValue);

            if (resolved != null)
            {
                node.Annotate(ResolvedTypeNameLiteralAnnotation.Key, new ResolvedTypeNameLiteralAnnotation(resolved));
            }
        }

        private IEntity TryResolveTypesMovedToDifferentNamespace(string typeName)
        {
            if (_moveToNamespace == null)
                return null;

            // The first configuration whose source name equals the string exactly wins, and later
            // duplicates are ignored.
            var moveConfig = _moveToNamespace.FirstOrDefault(m => m.Source.QualifiedName == typeName);

            if (moveConfig == null) return null;

            // For "Old.Ns.Foo" with target "New.Ns", this gives "Foo" and resolves "New.Ns.Foo"; a
            // name without a dot gives LastIndexOf -1 + 1 = 0, which keeps the whole string.
            var typeNameBeforeMove = typeName.Substring(typeName.LastIndexOf('.') + 1);
            return base.NameResolutionService.ResolveQualifiedName(moveConfig.Target + "." + typeNameBeforeMove);
        }
    }
}
