/*
 * Carries what an updater run shares: the configuration, fixed once constructed, a listener that
 * callers may set at any time, and a per-pass flag set that starts at None.
 */
using System;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;

namespace APIUpdater.Framework.Core
{
	[Flags]
	public enum APIUpdaterState
	{
		None = 0,
		SourceFileChangedOnCurrentPass = 1
	}

	public class APIUpdaterContext
	{
		public APIUpdaterContext(ConfigurationProvider configuration)
		{
			Configuration = configuration;
		}

		public ConfigurationProvider Configuration { get; private set; }

		public IAPIUpdaterListener Listener { get; set; }

		public APIUpdaterState State { get; set; }
	}
}
