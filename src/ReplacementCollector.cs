/*
 * Stores queued source updates per file name and applies them. ApplyOn skips files with no
 * updates, rewrites the rest through a BooDocument built with the configured tab size, and returns
 * only the changed files. PostUpdate runs after each update whose context is a LexicalInfo, unless
 * UnityScript is being updated. It turns the statement separators in the written text into the
 * indentation found before the update's location, then shifts the offset map to match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Core.Replacements;
using Boo.Lang.Compiler.Ast;

namespace BooUpdater
{
	public class ReplacementCollector : UpdateCollectorBase<LexicalInfo>
	{
		readonly int _defaultTabSize;
		readonly Dictionary<string, List<SourceUpdate>> _replacements = new Dictionary<string, List<SourceUpdate>>();

		public ReplacementCollector(int defaultTabSize)
		{
			_defaultTabSize = defaultTabSize;
		}

		public IEnumerable<SourceFile> ApplyOn(IEnumerable<SourceFile> input)
		{
			List<SourceFile> updatedFiles = new List<SourceFile>();
			foreach (var file in input)
			{
				var lexicalInfo = new LexicalInfo(file.FileName);

				// UpdatesFor also creates an empty list for a file it has not seen.
				if (!UpdatesFor(lexicalInfo).Any())
				{
					continue;
				}

				file.Contents = ApplyOn(new BooDocument(file.Contents, _defaultTabSize), lexicalInfo);
				updatedFiles.Add(file);
			}
			return updatedFiles;
		}

		protected override void PostUpdate(StringBuilder buffer, Document doc, IUpdateOffsetMapper mapper, SourceUpdate update)
		{
			var location = (update.Context as LexicalInfo);
			if (location == null)
				return;

			if (BooUpdater.UpdatingUnityScript) return;

			var updateStartOffset = doc.GetOffset(location.Line, location.Column);
			string indentation = CopyIndentationFromPreviousStatement((BooDocument)doc, updateStartOffset);
			buffer.Replace(BooBasedLanguageTraits.Instance.StatementSeparator, indentation);
			// shift map offsets by the size difference between what was written and what will be written
			mapper.OffsetLastBy(BooBasedLanguageTraits.Instance.StatementSeparator.Length - indentation.Length);
		}

		private static string CopyIndentationFromPreviousStatement(BooDocument doc, int startOffset)
		{
			// The indentation is the text from just after the nearest non-space character before
			// startOffset up to startOffset.
			int prevOp = doc.FirstNonSpaceBefore(startOffset - 1) + 1;
			return doc.Substring(prevOp, startOffset - prevOp);
		}

		protected override IList<SourceUpdate> UpdatesFor(LexicalInfo updateId)
		{
			// Lists are created on first request and kept per file name.
			_replacements.TryGetValue(updateId.FileName, out List<SourceUpdate> fileReplacements);

			if (fileReplacements == null)
			{
				fileReplacements = new List<SourceUpdate>();
				_replacements[updateId.FileName] = fileReplacements;
			}

			return fileReplacements;
		}
	}
}
