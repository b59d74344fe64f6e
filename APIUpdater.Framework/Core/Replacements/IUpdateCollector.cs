namespace APIUpdater.Framework.Core.Replacements
{
	/// <summary>
	/// Records edits of the original text of the file named by id; positions and ranges are in
	/// that original text.
	/// </summary>
	public interface IUpdateCollector<T>
	{
		void Replace(SourceRange range, string text, T id, object context = null);

		void Insert(SourcePosition position, string text, T id, object context = null);

		void Remove(SourceRange range, T id, object context = null);

		/// <summary>
		/// Takes the range's text, with the edits recorded inside it applied, to the position.
		/// </summary>
		void Move(SourceRange range, SourcePosition position, T id, object context = null);
	}

	public interface IUpdateOffsetMapper
	{
		/// <summary>
		/// Tells that the text written last became n characters shorter.
		/// </summary>
		void OffsetLastBy(int n);
	}
}
