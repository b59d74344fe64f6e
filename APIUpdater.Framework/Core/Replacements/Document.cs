namespace APIUpdater.Framework.Core.Replacements
{
	/// <summary>
	/// A text that edits are applied to; the language decides how lines and columns map to offsets.
	/// </summary>
	public abstract class Document
	{
		public abstract string Text { get; }

		public abstract int GetOffset(int line, int column);
	}
}
