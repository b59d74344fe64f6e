using System;

namespace APIUpdater.Framework.Log
{
	/// <summary>
	/// Writes each message at or above its level to standard error, as "prefix: message".
	/// </summary>
	public class ConsoleUpdateListener : IAPIUpdaterListener
	{
		readonly LogLevel _loggingLevel;
		readonly string _loggingPrefix;

		public ConsoleUpdateListener(LogLevel loggingLevel, string loggingPrefix)
		{
			_loggingLevel = loggingLevel;
			_loggingPrefix = loggingPrefix;
		}

		public void Log(LogLevel level, string format, params object[] args)
		{
			if (level >= _loggingLevel)
				Console.Error.WriteLine(_loggingPrefix + ": " + string.Format(format, args));
		}
	}
}
