namespace APIUpdater.Framework.Log
{
	/// <summary>
	/// Levels in ascending order of importance.
	/// </summary>
	public enum LogLevel
	{
		Verbose,
		Debug,
		Info,
		Normal,
		Warning,
		Error
	}

	public interface IAPIUpdaterListener
	{
		void Log(LogLevel level, string format, params object[] args);
	}
}
