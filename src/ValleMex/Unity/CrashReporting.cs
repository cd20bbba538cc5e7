/*
 * Records unhandled exceptions logged by Unity to a JSON file and uploads them on a later run.
 * OnEnable hooks HandleLog to Unity's log stream, and an Exception log makes it write a
 * CrashReportData to persistent storage and quit the application. Submit later reads that file,
 * converts it into a CrashReportDto and sends it through the AppClientHealthTracking given to
 * Init. The file is deleted after a successful upload or when it cannot be parsed. Init must run
 * before Submit whenever a report file may exist.
 */
namespace ValleMex.Unity
{
    using King.Core.Json;
    using King.Core.Future;
    using UnityEngine;
    using System.IO;
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// On-disk shape of a pending report, written by SaveCrashReportAndroid and read back by
    /// Submit; SaveCrashReportAndroid leaves LoadAddress and CustomFields unset.
    /// </summary>
    public class CrashReportData
    {
        public long TimeStampUtc;
        public string OsVersion;
        public string GameVersion;
        public string EngineName;
        public string EngineVersion;
        public string Message;
        public string LoadAddress;
        public string NativeStackTrace;
        public string InternalStackTrace;
        public string InternalMessage;
        public Dictionary<string, string> CustomFields;
        public List<string> Breadcrumbs;
    }

    public class CrashReporting : ScriptableObject
    {
        /// <summary>
        /// Saved as GameVersion in each report, which Submit then sends as the client version.
        /// </summary>
        public string ClientVersion = "0.0.0";
        private const string CrashReportFileName = "CrashReport.json";

        private King.Plataforma.AppClientHealthTracking appClientHealthTracking;

        /// <summary>
        /// Optional; when null, the saved report gets an empty breadcrumb list.
        /// </summary>
        public IBreadcrumbsProvider BreadcrumbsProvider;

        /// <summary>
        /// Appends a separator only when the data path lacks one, so both "dir" and "dir/" give
        /// "dir/CrashReport.json".
        /// </summary>
        private string CrashReportPath
        {
            get
            {
                string absoluteFilePath = Application.persistentDataPath;
                if (!absoluteFilePath.EndsWith("/") && !absoluteFilePath.EndsWith("\\"))
                {
                    absoluteFilePath += "/";
                }
                return absoluteFilePath + CrashReportFileName;
            }
        }

        public void Init(King.Plataforma.AppClientHealthTracking appClientHealthTracking)
        {
            this.appClientHealthTracking = appClientHealthTracking;
        }

        void OnEnable()
        {
            Debug.Log("CrashReporting -> OnEnable()");
            // Every Unity log message reaches HandleLog, which filters for exceptions.
            Application.logMessageReceived += HandleLog;
        }

        void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                // Only LogType.Exception triggers a save; Error and Assert logs are ignored, and
                // saving also ends the application.
                SaveCrashReportAndroid(logString, stackTrace);
            }
        }

        public void SimulateNativePlatformCrash()
        {
        }

        public Future<VoidResult> Submit()
        {
            Debug.Log("Attempting to Submit a crash report");
            string filePath = CrashReportPath;
            Debug.Log("Crash report path: " + filePath);
            // No pending report means nothing to send, so an already-resolved future is returned
            // and callers can chain on it uniformly.
            if (!File.Exists(filePath))
            {
                return Promise<VoidResult>.Resolved.Future;
            }

            string crashJson = File.ReadAllText(filePath);
            if (crashJson != null)
            {
                Debug.Log(crashJson);
            }
            else
            {
                Debug.Log("Found empty crash report");
            }
            CrashReportData parameters;
            try
            {
                parameters = JsonMapper.ToObject<CrashReportData>(crashJson);
            }
            catch (Exception) // If for any reason the crash report file cannot be converted to an object it means the content is invalid and should be deleted
            {
                // Removing an unparseable file keeps it from failing again on every later Submit;
                // the caller gets a rejected future.
                File.Delete(filePath);
                return Promise<VoidResult>.Rejected.Future;
            }

            string errorMessage = "{0}";

            var signInSource = ValleMex.GraphGetSignInSource();
            var userId = ValleMex.GetCoreUserId();
            var installId = ValleMex.GetInstallId();

            // The format string has a single placeholder, so errorMessage becomes InternalMessage
            // and the Message and LoadAddress arguments are not used; a null InternalMessage gives
            // an empty string.
            errorMessage = string.Format(errorMessage, parameters.InternalMessage, parameters.Message, parameters.LoadAddress);

            List<String> versions = new List<String>();
            versions.Add("ValleMex:" + ValleMex.GetVersion());
            // Managed and native traces are joined with a newline, managed first; the
            // Android-specific fields are left null and versions holds the single entry
            // "ValleMex:" plus the library version.
            var crashReport = new King.Plataforma.CrashReportDto(parameters.InternalStackTrace + '\n' + parameters.NativeStackTrace, versions, null, null, null, null, null, null, null, parameters.Breadcrumbs);

            // Timestamp, game and OS versions come from the saved file, while the device model and
            // the user and install ids come from the current run.
            Future<VoidResult> result = appClientHealthTracking.TrackCrashReport2(
                    signInSource,
                            userId,
                            parameters.TimeStampUtc,
                            installId,
                            SystemInfo.deviceModel,
                            parameters.GameVersion,
                            parameters.OsVersion,
                            errorMessage,
                            crashReport
                            );

            // The file is deleted only on success, so a failed upload leaves it in place for the
            // next Submit.
            result.Done += delegate (VoidResult a)
            {
                Debug.Log("Successfully submited a crash report.");
                File.Delete(filePath);
            };

            result.Error += result.DefaultErrorHandler;
            return result;
        }

        /// <summary>
        /// Reads Android's Build.VERSION.SDK_INT through JNI, so it gives a meaningful value only
        /// when running on Android.
        /// </summary>
        private int AndroidSdkLevel
        {
            get
            {
                var buildVersionClass = AndroidJNI.FindClass("android/os/Build$VERSION");
                var sdkIntField = AndroidJNI.GetStaticFieldID(buildVersionClass, "SDK_INT", "I");
                var sdkLevel = AndroidJNI.GetStaticIntField(buildVersionClass, sdkIntField);
                return sdkLevel;
            }
        }

        private void SaveCrashReportAndroid(string logString, string stackTrace)
        {
            // Message and NativeStackTrace are stored as empty strings; the Unity log text and
            // stack become the internal message and trace.
            string json = JsonMapper.ToJson(new CrashReportData
            {
                TimeStampUtc = DateTimeExtension.ToEpochTimeStampUtc(DateTime.UtcNow),
                OsVersion = "os_version_android_" + AndroidSdkLevel,
                GameVersion = ClientVersion,
                EngineName = "Unity",
                EngineVersion = Application.unityVersion,
                Message = string.Empty,
                InternalMessage = logString,
                InternalStackTrace = stackTrace,
                NativeStackTrace = string.Empty,
                Breadcrumbs = this.BreadcrumbsProvider != null ? this.BreadcrumbsProvider.GetBreadcrumbs() : new List<string>()
            });
            // WriteAllText replaces any earlier report, so only the latest unsent crash is kept.
            File.WriteAllText(CrashReportPath, json);
            Application.Quit();
        }
    }
}
