using System;

namespace APIUpdater.Framework.Util
{
	public static class ScriptUpdatingConstants
	{
		/// <summary>
		/// Holds what updated scripts call at run time when a call can't be rewritten statically.
		/// </summary>
		public static Type RuntimeHelperClass
		{
			get { return typeof(UnityEngine.Internal.APIUpdaterRuntimeHelpers); }
		}
	}
}
