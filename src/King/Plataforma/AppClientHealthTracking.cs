/*
 * Sends client crash reports to a server over JSON-RPC. AppClientHealthTracking wraps two remote
 * methods; each passes its arguments positionally to the inherited Invoke and returns the
 * resulting Future. CrashReportDto is the serializable payload for the second method, and each of
 * its fields is given a JSON name through a JsonName attribute.
 */
namespace King.Plataforma
{
	using System.Collections.Generic;
	using King.Core.Future;
	using King.Core.Json;
	using ValleMex.Unity;
	using System;

	public class AppClientHealthTracking : JsonRpcApiBase
	{

		/// <summary>
		/// Arguments are forwarded in declaration order, so reordering these parameters changes
		/// what the server receives in each position; the stack trace travels as a plain string.
		/// </summary>
		public Future<VoidResult> TrackCrashReport(int signInSource, long coreUserId, long timestamp, string installId, string model, string clientVersion, string osVersion, string errorMessage, string stackTrace)
		{
			return Invoke<VoidResult>("AppClientHealthTracking.trackCrashReport", signInSource, coreUserId, timestamp, installId, model, clientVersion, osVersion, errorMessage, stackTrace);
		}

		/// <summary>
		/// Same call shape as TrackCrashReport, except the last argument is a structured
		/// CrashReportDto instead of a raw stack trace.
		/// </summary>
		public Future<VoidResult> TrackCrashReport2(int signInSource, long coreUserId, long timestamp, string installId, string model, string clientVersion, string osVersion, string errorMessage, CrashReportDto crashReportDto)
		{
			return Invoke<VoidResult>("AppClientHealthTracking.trackCrashReport2", signInSource, coreUserId, timestamp, installId, model, clientVersion, osVersion, errorMessage, crashReportDto);
		}
	}

	[Serializable]
	public class CrashReportDto
	{
		public CrashReportDto() { }
		/// <summary>
		/// Copies every field of the source by assignment, so the new instance refers to the same
		/// Versions and LastEvents list objects as the source.
		/// </summary>
		public CrashReportDto(CrashReportDto _base) : this(_base.StackTrace, _base.Versions, _base.AndroidBuildFingerPrint, _base.AndroidFramePointerGuess, _base.AndroidStackPointerGuess, _base.AndroidSignalStackGuess, _base.AndroidSignalStackGuessFullRange, _base.AndroidSignalMarkerGuess, _base.AndroidAppUpdateMarkerGuess, _base.LastEvents) { }

		/// <summary>
		/// Assigns each argument as given, replacing the default empty lists; a null list argument
		/// leaves that field null.
		/// </summary>
		public CrashReportDto(string _stackTrace, List<string> _versions, string _androidBuildFingerPrint, string _androidFramePointerGuess, string _androidStackPointerGuess, string _androidSignalStackGuess, string _androidSignalStackGuessFullRange, string _androidSignalMarkerGuess, string _androidAppUpdateMarkerGuess, List<string> _lastEvents)
		{
			this.StackTrace = _stackTrace;
			this.Versions = _versions;
			this.AndroidBuildFingerPrint = _androidBuildFingerPrint;
			this.AndroidFramePointerGuess = _androidFramePointerGuess;
			this.AndroidStackPointerGuess = _androidStackPointerGuess;
			this.AndroidSignalStackGuess = _androidSignalStackGuess;
			this.AndroidSignalStackGuessFullRange = _androidSignalStackGuessFullRange;
			this.AndroidSignalMarkerGuess = _androidSignalMarkerGuess;
			this.AndroidAppUpdateMarkerGuess = _androidAppUpdateMarkerGuess;
			this.LastEvents = _lastEvents;
		}

		[JsonName("stackTrace")]
		public string StackTrace = null;

		[JsonName("versions")]
		public List<string> Versions = new List<string>();

		[JsonName("androidBuildFingerPrint")]
		public string AndroidBuildFingerPrint = null;

		[JsonName("androidFramePointerGuess")]
		public string AndroidFramePointerGuess = null;

		[JsonName("androidStackPointerGuess")]
		public string AndroidStackPointerGuess = null;

		[JsonName("androidSignalStackGuess")]
		public string AndroidSignalStackGuess = null;

		[JsonName("androidSignalStackGuessFullRange")]
		public string AndroidSignalStackGuessFullRange = null;

		[JsonName("androidSignalMarkerGuess")]
		public string AndroidSignalMarkerGuess = null;

		[JsonName("androidAppUpdateMarkerGuess")]
		public string AndroidAppUpdateMarkerGuess = null;

		[JsonName("lastEvents")]
		public List<string> LastEvents = new List<string>();
	}
}
