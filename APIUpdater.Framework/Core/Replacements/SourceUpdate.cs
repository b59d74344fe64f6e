namespace APIUpdater.Framework.Core.Replacements
{
	public enum SourceUpdateKind
	{
		Replace,
		Insert,
		Remove,
		Move
	}

	/// <summary>
	/// One recorded edit. Range is set for Replace, Remove and Move; Position for Insert and
	/// for the target of a Move.
	/// </summary>
	public class SourceUpdate
	{
		public SourceUpdate(SourceUpdateKind kind, SourceRange range, SourcePosition position, string text, int order, object context)
		{
			Kind = kind;
			Range = range;
			Position = position;
			Text = text;
			Order = order;
			Context = context;
		}

		public SourceUpdateKind Kind { get; private set; }

		public SourceRange Range { get; private set; }

		public SourcePosition Position { get; private set; }

		public string Text { get; private set; }

		/// <summary>
		/// Rank among the edits of its collector, by recording time.
		/// </summary>
		public int Order { get; private set; }

		public object Context { get; private set; }
	}
}
