namespace APIUpdater.Framework.Util
{
	/// <summary>
	/// Names generated variables after the member and the position they come from, so two of them
	/// in one file never clash.
	/// </summary>
	public class UniqueNameProvider
	{
		public static UniqueNameProvider Instance { get; } = new UniqueNameProvider();

		public string MakeName(string name, int line, int column)
		{
			return name + "_" + line + "_" + column;
		}
	}
}
