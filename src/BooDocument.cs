/*
 * Holds a script's text and converts between 1-based line/column positions and character offsets,
 * expanding tabs to the configured tab size. Most lookups go through ConvertPositionFormat, which
 * scans forward from a start point while tracking line and column and stops at the first position
 * a predicate accepts. On top of it sit character searches, a check that a string sits at a
 * location, and the position of the first token after a string.
 */
using System;
using Boo.Lang.Compiler.Ast;
using APIUpdater.Framework.Core.Replacements;

namespace BooUpdater
{
	public class BooDocument : Document
	{
		private readonly string _text;
		private readonly int _tabSize;
		
		public BooDocument (string text, int tabSize = 4)
		{
			_text = text;
			_tabSize = tabSize;
		}
		
		public char this[int offset] {
			get { return _text[offset]; }
		}
		
		public override string Text {
			get { return _text; }
		}
		
		/// <summary>
		/// Scans from the start of the text for the exact line and column; a position that is never
		/// reached gives offset 0.
		/// </summary>
		public override int GetOffset (int line, int column)
		{
			return ConvertPositionFormat (1, 1, 0, (l, c, _, __) => line == l && column == c, (_, __, offset) => offset);
		}
		
		public string FullPath { get; set; }
		
		public SourceLocation OffsetToSourceLocation (int offset)
		{
			return ConvertPositionFormat (1, 1, 0, (_, __, currOffset, ___) => currOffset == offset, (line, column, _) => new SourceLocation (line, column));
		}
		
		public SourceLocation FindNext (LexicalInfo start, char c)
		{
			// The search includes the start location itself, and with no match the start line and
			// column come back unchanged.
			return ConvertPositionFormat (start.Line, start.Column, GetOffset (start.Line, start.Column), (_, __, ___, candidate) => c == candidate, (line, column, offset) => new LexicalInfo (start.FileName, line, column));
		}
		
		public SourceLocation FindPrevious (LexicalInfo start, char c)
		{
			int offset = GetOffset (start.Line, start.Column);
			int line = start.Line;
			int column = start.Column;
			char currChar;
			// Walks backwards; on a line break or tab the column can't be counted down, so it is
			// recomputed from the offset.
			while (offset >= 0 && (currChar = _text[offset]) != c) {
				offset--;
				column--;
				if (currChar == '\n' || currChar == '\r' || currChar == '\t') {
					var otherSourceLocation = OffsetToSourceLocation (offset);
					column = otherSourceLocation.Column;
					line = otherSourceLocation.Line;
				}
			}
			
			return offset >= 0 ? new SourceLocation (line, column) : new SourceLocation (-1, -1);
		}
		
		/// <summary>
		/// Returns the location of the last matched character, counted on the start line: start
		/// column 5 and "foo" give column 7; null if the string runs past the end of the text or
		/// differs.
		/// </summary>
		public SourceLocation EndSourceLocationFor (LexicalInfo comparisonStart, string toBeCompared)
		{
			var startOffset = GetOffset (comparisonStart.Line, comparisonStart.Column);
			var endBlock =startOffset + toBeCompared.Length;
			if (endBlock > _text.Length)
				return null;
			
			return _text.Substring (startOffset, toBeCompared.Length) == toBeCompared ?
				new SourceLocation (comparisonStart.Line, comparisonStart.Column + toBeCompared.Length - 1) :
				null;
		}
		
		public SourceLocation TokenSourceLocationFollowing (LexicalInfo start, string toBeFollowed)
		{
			var startOffset = GetOffset (start.Line, start.Column);
			var followedOffset =_text.IndexOf (toBeFollowed, startOffset, StringComparison.InvariantCulture);
			
			if (followedOffset == -1)
				return null;
			
			followedOffset += toBeFollowed.Length;
			// Skips whitespace so the location points at the next token; when only whitespace
			// follows up to the end of the text, there is none.
			while (_text.Length > followedOffset && char.IsWhiteSpace (_text[followedOffset]))
				followedOffset++;
			
			return followedOffset < _text.Length ?
				this.OffsetToSourceLocation (followedOffset) :
				null;
		}
		
		/// <summary>
		/// The offset itself is checked first, and the walk stops at 0 even if that character is
		/// whitespace.
		/// </summary>
		public int FirstNonSpaceBefore (int offset)
		{
			while (offset > 0 && char.IsWhiteSpace (_text[offset]))
				offset--;
			return offset;
		}
		
		public string Substring (int start, int length)
		{
			return _text.Substring (start, length);
		}
		
		private T ConvertPositionFormat<T> (int line, int column, int offset, Func<int,int,int, char, bool> check, Func<int, int,int,T> returnFactory)
		{
			var originalLine = line;
			var originalColumn = column;
			while (offset < _text.Length) {
				var currChar = _text[offset];
				if (check(line, column, offset, currChar))
					return returnFactory (line, column, offset);
				
				offset++;
				
				// A "\r\n" pair counts as one break: the '\r' only advances the column, and the
				// following '\n' starts the new line.
				if (currChar == '\n' || (currChar == '\r' && offset < _text.Length && _text[offset] != '\n')) {
					line++;
					column = 1;
					continue;
				}
				column++;

				if (currChar == '\t') {
					// Moves to the next tab stop; with tab size 4 a tab at column 2 lands on
					// column 5, because stops are the columns where column % size == 1.
					while (column % _tabSize != 1)
						column++;
				}
			}
			
			// With no match, the caller gets its own starting line and column with offset 0.
			return returnFactory (originalLine, originalColumn, 0);
		}
	}
}	
