/*
 * Gathers an assembly closure breadth-first. Starting paths are made absolute and queued, and each
 * dequeued path is recorded once. Its metadata references then become sibling NAME.dll paths,
 * which are queued only when such a file exists, so references resolved from elsewhere are left
 * out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace APIUpdater.Framework.Util
{
	public static class AssemblyReferences
	{
		/// <summary>
		/// The given assemblies, then, transitively, the assemblies they reference that lie beside
		/// them as NAME.dll; full paths, each once. References are read from metadata, nothing is
		/// loaded.
		/// </summary>
		public static IEnumerable<string> CollectAssemblyReferencesAndDependencies(this IEnumerable<string> assemblyPaths)
		{
			var collected = new List<string>();
			// Case-insensitive, so the same file reached once as Foo.dll and once as foo.dll is
			// recorded and read a single time.
			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var pending = new Queue<string>();
			foreach (var path in assemblyPaths)
				pending.Enqueue(Path.GetFullPath(path));

			while (pending.Count > 0)
			{
				var path = pending.Dequeue();
				// Duplicates and reference cycles stop here: with A referencing B and B
				// referencing A, the result is A, B.
				if (!seen.Add(path))
					continue;

				collected.Add(path);
				var directory = Path.GetDirectoryName(path);
				foreach (var name in ReferencedAssemblyNames(path))
				{
					// The directory comes from a full path, so the candidate is full as well and
					// compares equal to a path given directly by the caller.
					var candidate = Path.Combine(directory, name + ".dll");
					if (File.Exists(candidate))
						pending.Enqueue(candidate);
				}
			}

			return collected;
		}

		static IEnumerable<string> ReferencedAssemblyNames(string path)
		{
			var names = new List<string>();
			using (var stream = File.OpenRead(path))
			using (var peReader = new PEReader(stream))
			{
				// A file without metadata is still listed but contributes no references.
				if (!peReader.HasMetadata)
					return names;

				var metadata = peReader.GetMetadataReader();
				foreach (var handle in metadata.AssemblyReferences)
					names.Add(metadata.GetString(metadata.GetAssemblyReference(handle).Name));
			}
			return names;
		}
	}
}
