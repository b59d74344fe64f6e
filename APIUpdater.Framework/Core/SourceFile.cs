/*
 * Pairs a script's file name, fixed at construction, with text that may be replaced.
 */
namespace APIUpdater.Framework.Core
{
	public class SourceFile
	{
		public SourceFile(string fileName, string contents)
		{
			FileName = fileName;
			Contents = contents;
		}

		public string FileName { get; private set; }

		public string Contents { get; set; }
	}
}
