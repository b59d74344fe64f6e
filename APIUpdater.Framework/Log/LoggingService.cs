/*
 * Warns through the given listener that an expression could not be retargeted because it is no
 * call, naming its location and replacement.
 */
namespace APIUpdater.Framework.Log
{
	public static class LoggingService
	{
		public static void LogInvalidExpressionInMethodRetargeting(IAPIUpdaterListener listener, string expression, string location, string replacement)
		{
			listener.Log(LogLevel.Warning, "Expression '{0}' at {1} cannot be retargeted by '{2}': it is not a call. Please update it manually.", expression, location, replacement);
		}
	}
}
