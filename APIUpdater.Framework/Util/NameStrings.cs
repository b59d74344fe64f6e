using System.Text.RegularExpressions;

namespace APIUpdater.Framework.Util
{
	public static class NameStrings
	{
		static readonly Regex TrailingRanks = new Regex(@"(\[,*\])+$");
		static readonly Regex GenericArity = new Regex(@"`\d+");

		/// <summary>
		/// Doubles braces so that the text is printed as is when used as a format string.
		/// </summary>
		public static string NormalizeForStringFormat(this string text)
		{
			return text.Replace("{", "{{").Replace("}", "}}");
		}

		/// <summary>
		/// "Int32[]", "Int32[,]" and "Int32[][]" become "Int32".
		/// </summary>
		public static string RemoveRankInformation(this string typeName)
		{
			return TrailingRanks.Replace(typeName, string.Empty);
		}

		/// <summary>
		/// "Outer`1+Inner" becomes "Outer.Inner".
		/// </summary>
		public static string ILToSourceCodeName(this string typeName)
		{
			return GenericArity.Replace(typeName, string.Empty).Replace('+', '.');
		}

		/// <summary>
		/// "A.B/C" (metadata's nesting) becomes "A.B+C" (reflection's).
		/// </summary>
		public static string NormalizedAsILInnerClassName(this string typeName)
		{
			return typeName.Replace('/', '+');
		}
	}
}
