/*
 * Holds the entity that a type-name string literal resolved to, stored on an AST node as an
 * annotation under Key.
 */
using Boo.Lang.Compiler.TypeSystem;

namespace BooUpdater
{
    class ResolvedTypeNameLiteralAnnotation
    {
        public ResolvedTypeNameLiteralAnnotation(IEntity resolved)
        {
        	Entity = resolved;
        }
        
        internal IEntity Entity { get; private set; }
        
        /// <summary>
        /// The key is the class's full name, so writers and readers of the annotation agree on it.
        /// </summary>
        public static string Key = typeof(ResolvedTypeNameLiteralAnnotation).FullName;
    }
}
