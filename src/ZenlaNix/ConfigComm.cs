/*
 * Holds process-wide boolean flags in static fields, with a reset for some of them.
 */
namespace ZenlaNix
{
    internal static class ConfigComm
    {
        public static bool Quit;
        public static bool Run;
		public static bool QuickRun;
		public static bool FailedQuickRun;
        public static bool ScreenSaver;
        public static bool ProtectOnly;
        public static bool InstallUpdate;
		public static bool UpdateAvailable;

		/// <summary>
		/// create a method to reset all the bools
		/// </summary>
		public static void Reset()
		{
			// Clears only QuickRun, Quit, Run and FailedQuickRun; ScreenSaver, ProtectOnly,
			// InstallUpdate and UpdateAvailable keep their values.
			QuickRun = false;
			Quit = false;
			Run = false;
			FailedQuickRun = false;
		}

	}
}
