using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace APIUpdater.Framework.Core.Replacements
{
	/// <summary>
	/// Applies a collector's edits to a document's text. Each Move makes a region of its own: the
	/// edits that fall inside its range are applied to the moved text, which is then written at
	/// the Move's target like an Insert. Within a region, edits are written in ascending order
	/// of position into a buffer holding the region's text, inserts before ranges at the same
	/// place, inserts in recorded order; an edit starting inside a range already replaced or
	/// removed in the same region is dropped.
	/// </summary>
	internal class SourceUpdateApplier
	{
		readonly string _text;
		readonly Action<StringBuilder, IUpdateOffsetMapper, SourceUpdate> _postUpdate;
		readonly List<Edit> _edits;
		readonly Edit _root;

		public SourceUpdateApplier(Document doc, IEnumerable<SourceUpdate> updates, Action<StringBuilder, IUpdateOffsetMapper, SourceUpdate> postUpdate)
		{
			_text = doc.Text;
			_postUpdate = postUpdate;
			_root = new Edit(0, _text.Length);
			_edits = updates.Select(update => new Edit(update, doc, _text.Length)).ToList();
		}

		public string Apply()
		{
			foreach (var edit in _edits)
			{
				edit.Holder = InnermostMoveHolding(edit, false);
				(edit.Holder ?? _root).Steps.Add(new Step(edit, edit.Start, edit.End, edit.Kind == SourceUpdateKind.Insert, false));
				if (edit.Kind == SourceUpdateKind.Move)
					(InnermostMoveHolding(edit, true) ?? _root).Steps.Add(new Step(edit, edit.Target, edit.Target, true, true));
			}

			ResolveOverlaps(_root);
			foreach (var move in _edits.Where(edit => edit.Kind == SourceUpdateKind.Move))
				ResolveOverlaps(move);

			return Render(_root);
		}

		Edit InnermostMoveHolding(Edit edit, bool target)
		{
			return _edits
				.Where(move => move.Kind == SourceUpdateKind.Move && Holds(move, edit, target))
				.OrderByDescending(move => move.Start)
				.ThenBy(move => move.End)
				.ThenBy(move => move.Order)
				.FirstOrDefault();
		}

		/// <summary>
		/// Whether the edit (or the Move's target) travels with the text of move: it starts
		/// strictly inside the range; at the range's first character only a Replace or a Remove
		/// does, and an Insert recorded after the Move.
		/// </summary>
		static bool Holds(Edit move, Edit edit, bool target)
		{
			if (move == edit || move.End <= move.Start)
				return false;

			var at = target ? edit.Target : edit.Start;
			if (at > move.Start && at < move.End)
				return true;
			if (at != move.Start || target)
				return false;

			switch (edit.Kind)
			{
				case SourceUpdateKind.Replace:
				case SourceUpdateKind.Remove:
					return true;
				case SourceUpdateKind.Insert:
					return edit.Order > move.Order;
				default:
					return false;
			}
		}

		static void ResolveOverlaps(Edit region)
		{
			region.Steps = region.Steps
				.OrderBy(step => step.Start)
				.ThenBy(step => step.IsPoint ? 0 : 1)
				.ThenBy(step => step.Edit.Order)
				.ToList();

			var coveredUntil = region.Start;
			foreach (var step in region.Steps)
			{
				if (step.Start < coveredUntil)
				{
					step.Dropped = true;
					if (!step.IsPoint && step.Edit.Kind == SourceUpdateKind.Move)
						step.Edit.Dropped = true;
					continue;
				}
				if (!step.IsPoint)
					coveredUntil = Math.Max(coveredUntil, step.End);
			}
		}

		static bool IsLive(Edit move)
		{
			for (var current = move; current != null; current = current.Holder)
			{
				if (current.Dropped)
					return false;
			}
			return true;
		}

		string Render(Edit region)
		{
			var buffer = new StringBuilder(_text, region.Start, region.End - region.Start, _text.Length);
			var mapper = new OffsetMapper { Delta = -region.Start };

			foreach (var step in region.Steps.Where(step => !step.Dropped))
			{
				var isCut = step.Edit.Kind == SourceUpdateKind.Move && !step.IsPaste;
				string text;
				if (step.IsPaste)
				{
					if (!IsLive(step.Edit))
						continue;
					text = Render(step.Edit);
				}
				else
				{
					text = isCut ? string.Empty : step.Edit.Update.Text;
				}

				var start = step.Start + mapper.Delta;
				var length = Math.Min(step.End, region.End) - step.Start;
				buffer.Remove(start, length).Insert(start, text);
				mapper.Delta += text.Length - length;

				if (!isCut)
					_postUpdate(buffer, mapper, step.Edit.Update);
			}

			return buffer.ToString();
		}

		class OffsetMapper : IUpdateOffsetMapper
		{
			/// <summary>
			/// Added to an offset of the original text, past the edits written so far, it gives
			/// the offset in the buffer.
			/// </summary>
			public int Delta;

			public void OffsetLastBy(int n)
			{
				Delta -= n;
			}
		}

		/// <summary>
		/// An edit in offsets of the original text, End exclusive; for a Move also the region that
		/// renders its text.
		/// </summary>
		class Edit
		{
			public Edit(int start, int end)
			{
				Start = start;
				End = end;
			}

			public Edit(SourceUpdate update, Document doc, int textLength)
			{
				Update = update;
				if (update.Kind == SourceUpdateKind.Insert)
				{
					Start = End = OffsetOf(doc, update.Position, textLength);
					return;
				}

				Start = OffsetOf(doc, update.Range.Start, textLength);
				End = Math.Max(Start, Math.Min(OffsetOf(doc, update.Range.End, textLength) + 1, textLength));
				if (update.Kind == SourceUpdateKind.Move)
					Target = OffsetOf(doc, update.Position, textLength);
			}

			public SourceUpdate Update { get; private set; }
			public SourceUpdateKind Kind => Update.Kind;
			public int Order => Update.Order;
			public int Start { get; private set; }
			public int End { get; private set; }
			public int Target { get; private set; }
			public Edit Holder;
			public bool Dropped;
			public List<Step> Steps = new List<Step>();

			static int OffsetOf(Document doc, SourcePosition position, int textLength)
			{
				return Math.Min(Math.Max(doc.GetOffset(position.Line, position.Column), 0), textLength);
			}
		}

		/// <summary>
		/// What an edit does in one region: a point (an Insert, or the target of a Move) or a range
		/// (a Replace, a Remove, or the cut of a Move).
		/// </summary>
		class Step
		{
			public Step(Edit edit, int start, int end, bool isPoint, bool isPaste)
			{
				Edit = edit;
				Start = start;
				End = end;
				IsPoint = isPoint;
				IsPaste = isPaste;
			}

			public Edit Edit { get; private set; }
			public int Start { get; private set; }
			public int End { get; private set; }
			public bool IsPoint { get; private set; }
			public bool IsPaste { get; private set; }
			public bool Dropped;
		}
	}
}
