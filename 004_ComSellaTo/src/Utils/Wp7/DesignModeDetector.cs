/*
 * Detects whether the code runs in a designer by probing isolated-storage settings once and
 * caching the result.
 */
#region ================================================== using =
using System;
using System.IO.IsolatedStorage;
#endregion using

namespace Com.SellaTo.Utils.Wp7
{
	/// <summary>Check DesignModeDetector.IsInDesignMode to see if in designer.</summary>
	public static class DesignModeDetector
	{
		private static readonly object lock_s_IsInDesignMode = new object ();
		private static bool? s_IsInDesignMode = null;
		public static bool IsInDesignMode
		{
			get
			{
				// The first check skips the lock after the result is cached. The second check,
				// inside the lock, stops concurrent first callers from probing twice.
				if (s_IsInDesignMode != null)
					return s_IsInDesignMode.Value;
				lock (lock_s_IsInDesignMode)
				{
					if (s_IsInDesignMode != null)
						return s_IsInDesignMode.Value;
					try
					{
						// The result of Contains is discarded. Only whether the access throws
						// matters: if it throws, designer mode is assumed.
						IsolatedStorageSettings.ApplicationSettings.Contains ("nonsense_text_abcdef");
						s_IsInDesignMode = false;
					}
					catch (Exception)
					{
						s_IsInDesignMode = true;
					}
				}
				return s_IsInDesignMode.Value;
			}
		}
	}
}
