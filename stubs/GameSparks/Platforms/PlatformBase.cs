// Stand-in for the GameSparks SDK (GameSparks.Platforms.PlatformBase): the session's credentials and exception reporting; not GameSparks' code.
using System;
using UnityEngine;

namespace GameSparks.Platforms {
	public abstract class PlatformBase {
		public string UserId { get; set; }

		public string AuthToken { get; set; }

		// Exceptions thrown by response and message handlers go here; with no subscriber they are logged.
		public event Action<Exception> ExceptionReporter;

		internal void ReportException(Exception e) {
			if (ExceptionReporter != null) ExceptionReporter(e);
			else Debug.LogException(e);
		}
	}
}
