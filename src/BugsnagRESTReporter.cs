/*
 * Builds Bugsnag-style error report objects from a Unity log message and its stack-trace string.
 * ReportFactory holds the API key, user and app, and Create wraps one Exception in one Event
 * inside a Report that gets a default Notifier. The Exception constructor runs the shared regex
 * over the trace twice: once to turn every match into a frame, and once to take the error class
 * from the first dotted method name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;

public class BugsnagRESTReporter {

	public class Notifier {
		public string name = "Custom-REST";
		public string version = "0.0.1";
		public string url = "http://github.com";
	}

	/// <summary>
	/// Group 1 captures the token before the parenthesised arguments. Groups 2 and 3 capture the
	/// file and line after "(at " or "] in ". That location part is optional, so both groups can
	/// come back empty.
	/// </summary>
	static public Regex unityExpression = new Regex(@"(\S+)\s*\(.*?\)\s*(?:(?:\[.*\]\s*in\s|\(at\s*\s*)(.*):(\d+))?",
			RegexOptions.IgnoreCase | RegexOptions.Multiline);

	public class StackTraceElement {
		public string file;
		public int lineNumber;
		public string method;
	}

	public class Exception {
		public string errorClass;
		public string message;
		public System.Collections.Generic.List<StackTraceElement> stacktrace;

		public Exception (string message, string reason, string stacktrace)
		{
			this.message = message;
			this.stacktrace = GetStackTrace (stacktrace);
			this.errorClass = GetErrorClass (stacktrace);
		}

		/// <summary>
		/// For example, "Game.Player.Jump () (at Assets/Player.cs:42)" yields the frame Jump,
		/// Assets/Player.cs, 42. A trace with no matches yields an empty list.
		/// </summary>
		public System.Collections.Generic.List<StackTraceElement> GetStackTrace (string stackTrace) {
			var stackTraceElements = new System.Collections.Generic.List<StackTraceElement> ();

			foreach (Match match in unityExpression.Matches (stackTrace)) {
				var method = match.Groups [1].Value;

				if (method == string.Empty) {
					method = "Unknown method";
				} else {
					// Only the text after the last dot is kept, so the namespace and class are
					// dropped from the frame's method name.
					var last = method.LastIndexOf (".");
					if (last >= 0) {
						method = method.Substring (last + 1);
					}
				}

				var file = match.Groups [2].Value;
				if (file == string.Empty || file == "<filename unknown>") {
					file = "unknown file";
				}
				var lineNo = match.Groups [3].Value;
				if (lineNo == string.Empty) {
					lineNo = "0";
				}
				var frame = new StackTraceElement {
					file = file,
					lineNumber = System.Convert.ToInt32 (lineNo),
					method = method
				};
				stackTraceElements.Add (frame);
			}

			return stackTraceElements;
		}

		/// <summary>
		/// Returns everything before the last dot of the first match whose token contains a dot,
		/// such as "Game.Player" for the trace above. If no match has a dot, it returns
		/// "&lt;unknown&gt;".
		/// </summary>
		public string GetErrorClass (string stackTrace)
		{
			foreach (Match match in unityExpression.Matches (stackTrace)) {
				var method = match.Groups [1].Value;

				if (method == string.Empty) {
					method = "Unknown method";
				} else {
					var last = method.LastIndexOf (".");
					if (last >= 0) {
						return method.Substring (0, last);
					}
				}
			}
			return "<unknown>";
		}
	}

	public class User {
		public string id;
		public string name;
		public string email;
	}

	public class App {
		public string id;
		public string version;
		public int versionCode;
		public string bundleVersion;
		public string buildUUID;
		public string releaseStage;
	}

	public class Event {
		public string payloadVersion = "4";
		public bool unhandled;
		public System.Collections.Generic.List<Exception> exceptions;
		public System.Collections.Generic.List<string> breadcrumbs;
		public User user;
		public App app;
	}

	public class Report {
		public string apiKey;
		public Notifier notifier;
		public System.Collections.Generic.List<Event> events;

		public Report (string apiKey, System.Collections.Generic.List<Event> events) 
		{
			this.apiKey = apiKey;
			this.events = events;
			this.notifier = new Notifier ();
		}
	}

	public class ReportFactory {
		public string apiKey;
		public User user;
		public App app;

		public ReportFactory (string apiKey, User user, App app) 
		{
			this.apiKey = apiKey;
			this.user = user;
			this.app = app;
		}

		/// <summary>
		/// Every event this factory creates refers to the factory's own User and App instances
		/// rather than copies. Changing them later therefore changes what earlier reports hold.
		/// </summary>
		public Report Create(string exception, string reason, string stackTrace)
		{
			var ev = new Event {
				user = user,
				app = app,
				exceptions = new System.Collections.Generic.List<Exception> {
					new Exception (exception, reason, stackTrace)
				},
				breadcrumbs = new System.Collections.Generic.List<string>()
			};

			return new Report (apiKey, new System.Collections.Generic.List<Event>() { ev });
		}
	}
}
