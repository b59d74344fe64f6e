namespace APIUpdater.Framework.SourceCode
{
	public static class SourceCodeNames
	{
		/// <summary>
		/// "A.B+C" (reflection's nesting) becomes "A.B.C" (source code's).
		/// </summary>
		public static string NormalizedAsCSharpInnerClassName(this string name)
		{
			return name.Replace('+', '.');
		}
	}
}
