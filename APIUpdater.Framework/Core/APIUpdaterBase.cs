using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Core
{
	public abstract class APIUpdaterBase
	{
		protected APIUpdaterBase(ConfigurationProvider configuration)
		{
			Configuration = configuration;
		}

		public ConfigurationProvider Configuration { get; private set; }

		/// <summary>
		/// Set during a pass when an applied change asks for the updated text to be updated again.
		/// </summary>
		public bool RequiresMorePasses { get; protected set; }

		/// <summary>
		/// Guards against changes that keep asking for passes while still changing the text.
		/// </summary>
		protected virtual int MaxPasses => 10;

		/// <summary>
		/// Updates copies of the inputs, pass after pass while a pass asks for more and changed
		/// something, and returns, in input order, the files whose text changed, with their final
		/// text. The inputs themselves are left as they are.
		/// </summary>
		public IEnumerable<SourceFile> Update(IEnumerable<SourceFile> inputs, UpdaterParameters parameters)
		{
			if (inputs == null)
				throw new ArgumentNullException(nameof(inputs));

			parameters = parameters ?? new UpdaterParameters();
			var originals = inputs.ToArray();
			var working = originals.Select(file => new SourceFile(file.FileName, file.Contents)).ToArray();

			var passes = 0;
			bool changed;
			do
			{
				RequiresMorePasses = false;
				changed = RunPass(working, parameters);
				passes++;
			} while (RequiresMorePasses && changed && passes < MaxPasses);

			return working.Where((file, i) => file.Contents != originals[i].Contents).ToList();
		}

		protected abstract IEnumerable<SourceFile> RunUpdater(SourceFile[] inputs, UpdaterParameters parameters);

		bool RunPass(SourceFile[] working, UpdaterParameters parameters)
		{
			var before = working.Select(file => file.Contents).ToArray();
			var results = RunUpdater((SourceFile[])working.Clone(), parameters) ?? Enumerable.Empty<SourceFile>();

			foreach (var result in results.ToList())
			{
				var index = Array.IndexOf(working, result);
				if (index < 0)
					index = Array.FindIndex(working, file => file.FileName == result.FileName);
				if (index >= 0)
					working[index].Contents = result.Contents;
			}

			return working.Where((file, i) => file.Contents != before[i]).Any();
		}
	}
}
