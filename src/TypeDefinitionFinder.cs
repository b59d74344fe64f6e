/*
 * Searches a compile unit for a class definition with a given simple name, keeping the last match
 * visited. OnClassDefinition does not call base, so classes nested inside a class are not
 * searched.
 */
using System;
using System.Collections.Generic;
using Boo.Lang.Compiler.Ast;

namespace BooUpdater {
    public class TypeDefinitionFinder : FastDepthFirstVisitor {
        readonly string typeSimpleName;
        public TypeDefinitionFinder(String typeSimpleName) {
            this.typeSimpleName = typeSimpleName;
        }

        public TypeDefinition Type {
            private set;
            get;
        }

        /// <summary>
        /// A found class clashes when it has no enclosing namespace or its namespace is among the
        /// imports.
        /// </summary>
        public bool IsUserTypeNameClash (ISet<string> imports) {
            return (Type == null) ? false : Type.EnclosingNamespace == null || imports.Contains (Type.EnclosingNamespace.Name);
        }

        public override void OnClassDefinition (ClassDefinition node) {
            if (typeSimpleName == node.Name)
                Type = node;
        }
    }
}
