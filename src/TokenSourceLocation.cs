/*
 * Pairs the start and end source locations of a token; TypeReferenceReplacer reads one from a
 * local's annotation to find the range to replace.
 */
using Boo.Lang.Compiler.Ast;

namespace BooUpdater
{
    public class TokenSourceLocation
    {
        public TokenSourceLocation(SourceLocation start, SourceLocation end)
        {
        	Start = start;
        	End = end;
        }
        
        public SourceLocation Start { get; private set; }
        
        public SourceLocation End { get; private set; }
    }
}
