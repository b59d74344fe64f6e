/*
 * Decides whether a type name written into source needs its namespace prefix. The namespace comes
 * either from the text before the last dot of a full name or from a TypeReferenceSpec. The name is
 * then qualified when that namespace is not imported, or when a user class of the same simple name
 * would clash.
 */
using System.Collections.Generic;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Boo.Lang.Compiler.Ast;

namespace BooUpdater {
    public static class StringExtensions {
        public static string QualifyAsRequired(this string typeName, string typeWithTargetNamespace, ISet<string> namespacesInScope, CompileUnit compileUnit) {
            // For example, "A.B.Foo" gives "A.B"; with no dot, the name is returned unchanged.
            int lastIndexOf = typeWithTargetNamespace.LastIndexOf('.');

            if (lastIndexOf == -1) return typeName;

            string @namespace = typeWithTargetNamespace.Substring (0, lastIndexOf);

            return typeName.QualifyAsRequiredInternal (@namespace, namespacesInScope, compileUnit);
        }

        public static string QualifyAsRequired (this string typeName, TypeReferenceSpec typeWithTargetNamespace, ISet<string> namespacesInScope, CompileUnit compileUnit) {
            return typeName.QualifyAsRequiredInternal (typeWithTargetNamespace.Namespace, namespacesInScope, compileUnit);
        }

        /// <summary>
        /// Example: for "Foo" in namespace "A.B" with imports {A.B}, the result is "Foo" when the
        /// compile unit has no user Foo. It is "A.B.Foo" when the compile unit defines a global Foo
        /// or a Foo in an imported namespace.
        /// </summary>
        private static string QualifyAsRequiredInternal (this string typeName, string @namespace, ISet<string> namespacesInScope, CompileUnit compileUnit) {
            if (string.IsNullOrEmpty (@namespace))
                return typeName;

            if (!namespacesInScope.Contains (@namespace))
                return @namespace + "." + typeName;

            var visitor = new TypeDefinitionFinder (typeName);
            compileUnit.Accept (visitor);

            return visitor.IsUserTypeNameClash (namespacesInScope) ? @namespace + "." + typeName : typeName;
        }
    }
}
