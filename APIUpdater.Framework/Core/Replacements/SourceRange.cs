namespace APIUpdater.Framework.Core.Replacements
{
	/// <summary>
	/// A line and a column, both counted from 1.
	/// </summary>
	public class SourcePosition
	{
		public SourcePosition(int line, int column)
		{
			Line = line;
			Column = column;
		}

		public int Line { get; private set; }

		public int Column { get; private set; }
	}

	/// <summary>
	/// A span of text whose start and end are both inclusive: (5,9)-(5,17) covers 9 characters.
	/// </summary>
	public class SourceRange
	{
		public SourceRange(SourcePosition start, SourcePosition end)
		{
			Start = start;
			End = end;
		}

		public SourceRange(int startLine, int startColumn, int endLine, int endColumn)
			: this(new SourcePosition(startLine, startColumn), new SourcePosition(endLine, endColumn))
		{
		}

		public SourcePosition Start { get; private set; }

		public SourcePosition End { get; private set; }
	}
}
