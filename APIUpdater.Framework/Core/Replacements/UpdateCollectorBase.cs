using System.Collections.Generic;
using System.Text;

namespace APIUpdater.Framework.Core.Replacements
{
	public abstract class UpdateCollectorBase<T> : IUpdateCollector<T>
	{
		int _recorded;

		public void Replace(SourceRange range, string text, T id, object context = null)
		{
			Record(id, SourceUpdateKind.Replace, range, null, text, context);
		}

		public void Insert(SourcePosition position, string text, T id, object context = null)
		{
			Record(id, SourceUpdateKind.Insert, null, position, text, context);
		}

		public void Remove(SourceRange range, T id, object context = null)
		{
			Record(id, SourceUpdateKind.Remove, range, null, string.Empty, context);
		}

		public void Move(SourceRange range, SourcePosition position, T id, object context = null)
		{
			Record(id, SourceUpdateKind.Move, range, position, null, context);
		}

		/// <summary>
		/// Applies the edits recorded for id to the document's text and returns the new text.
		/// </summary>
		public string ApplyOn(Document doc, T id)
		{
			var applier = new SourceUpdateApplier(doc, UpdatesFor(id), (buffer, mapper, update) => PostUpdate(buffer, doc, mapper, update));
			return applier.Apply();
		}

		protected abstract IList<SourceUpdate> UpdatesFor(T id);

		/// <summary>
		/// Runs right after an edit's text was written into buffer. An override that shortens the
		/// text just written by n characters must call mapper.OffsetLastBy(n).
		/// </summary>
		protected virtual void PostUpdate(StringBuilder buffer, Document doc, IUpdateOffsetMapper mapper, SourceUpdate update)
		{
		}

		void Record(T id, SourceUpdateKind kind, SourceRange range, SourcePosition position, string text, object context)
		{
			UpdatesFor(id).Add(new SourceUpdate(kind, range, position, text, _recorded++, context));
		}
	}
}
