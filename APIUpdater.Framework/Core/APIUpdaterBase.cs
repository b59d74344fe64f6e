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
		/// Updates copies of the inputs, pass after pass while a pass asks for more and changed
		/// something, and returns, in input order, the files whose text changed, with their final
		/// text. The inputs themselves are left as they are.
		/// </summary>
		public IEnumerable<SourceFile> Update(IEnumerable<SourceFile> inputs, UpdaterParameters parameters)
		{
			var originals = inputs.ToArray();
			var working = originals.Select(file => new SourceFile(file.FileName, file.Contents)).ToArray();

			bool changed;
			do
			{
				RequiresMorePasses = false;
				var before = working.Select(file => file.Contents).ToArray();
				// RunUpdater writes the new text into the files it returns, which are the working copies.
				RunUpdater(working, parameters).ToList();
				changed = working.Where((file, i) => file.Contents != before[i]).Any();
			}
			while (RequiresMorePasses && changed);

			return working.Where((file, i) => file.Contents != originals[i].Contents).ToList();
		}

		/// <summary>
		/// Updates the inputs once, writing the new text into each file it returns.
		/// </summary>
		protected abstract IEnumerable<SourceFile> RunUpdater(SourceFile[] inputs, UpdaterParameters parameters);
	}
}
