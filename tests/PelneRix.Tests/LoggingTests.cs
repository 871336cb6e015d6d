/*
 * Exercises LoggingUtil's static logging in several ways. Messages logged before set-up are
 * cached, then replayed, dropped or saved to their own file. The trace level and log type decide
 * what reaches the trace file, the trace file is rotated at set-up, and failed set-ups and
 * exceptions are logged. Each test runs inside a FreshLogging, which saves and resets
 * LoggingUtil's changeable statics, points logging at a new folder and restores everything on
 * Dispose, so no test sees another's cache or configuration. Assertions read the file through
 * FreshLogging.Read, which first calls WriteCachedDebugLogsToTraceFile so that cached debug
 * messages are included.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using AddinExpress.MSO;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.Logging.Constants;
using Xunit;

namespace PelneRix.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// LoggingUtil as a freshly started add-in has it (nothing set up, nothing cached), writing
        /// into its own folder; every static of LoggingUtil is put back on Dispose.
        /// </summary>
        private sealed class FreshLogging : IDisposable
        {
            /// <summary>
            /// Reflection can only save and set back static fields that are neither const nor
            /// readonly, so Fields holds exactly those, public or not. Its order is fixed once, and
            /// _saved is indexed by that same order.
            /// </summary>
            private static readonly FieldInfo[] Fields = typeof(LoggingUtil)
                .GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(field => !field.IsLiteral && !field.IsInitOnly).ToArray();

            /// <summary>
            /// The value of each entry of Fields, at the same index, taken before the reset in the
            /// constructor.
            /// </summary>
            private readonly object[] _saved;
            /// <summary>
            /// ProductAppDataFullDirectoryPath belongs to ProductConstants, not LoggingUtil, so
            /// Fields does not cover it and it is saved on its own; one test changes it.
            /// </summary>
            private readonly string _savedAppData;

            /// <summary>
            /// A new folder under the test root, unique per instance through a GUID, so existence
            /// checks and rotation only ever see this test's files.
            /// </summary>
            public string Folder { get; }

            public string Trace => Path.Combine(Folder, LoggingUtil.TRACE_FILE_NAME);

            public FreshLogging()
            {
                // TestEnvironment first: it points AppData and the log folder at the test root.
                Folder = Path.Combine(TestEnvironment.Root, "log-" + Guid.NewGuid().ToString("N"));
                // The test environment has already pointed AppData at the test root, so this saves
                // that value for Dispose.
                _savedAppData = ProductConstants.ProductAppDataFullDirectoryPath;
                // Copy runs before the reset, so a saved generic collection is a separate instance
                // that stays as it was, even if the live one is later changed in place.
                _saved = Fields.Select(field => Copy(field.GetValue(null))).ToArray();
                // Fields typed string, int or object keep their current values. Every other field
                // is reset: the cached debug list becomes an empty List<string>, value types get
                // their default, and other reference types become null.
                foreach (FieldInfo field in Fields.Where(field => !new[] { typeof(string), typeof(int), typeof(object) }.Contains(field.FieldType)))
                {
                    object fresh = field.Name == "_cachedDebugMessageForTraceLog" ? new System.Collections.Generic.List<string>()
                        : field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null;
                    field.SetValue(null, fresh);
                }
                Directory.CreateDirectory(Folder);
                // The sub-directory path is what places Trace.txt inside Folder, which the Trace
                // property relies on.
                LoggingUtil.ProductAppDataSubDirectoryPath = Folder;
            }

            /// <summary>
            /// A generic collection is rebuilt through the constructor that takes a collection; for
            /// example, a List&lt;string&gt; holding two cached messages becomes a new list with
            /// the same two. Any other value, including arrays and non-generic collections, is
            /// returned as the same reference.
            /// </summary>
            private static object Copy(object value) =>
                value is ICollection && value.GetType().IsGenericType ? Activator.CreateInstance(value.GetType(), value) : value;

            /// <summary>
            /// maxSize is the trace-file size limit checked at set-up (the rotation test relies on
            /// it). Level and type go straight to SetUpLogging, with Folder as the log directory.
            /// </summary>
            public void SetUp(int level, int maxSize = 1000000, CustomerConfiguredLogType type = CustomerConfiguredLogType.Trace) =>
                LoggingUtil.SetUpLogging(type, level, maxSize, Folder, "PelneRix tests");

            public string Read()
            {
                // Debug messages may still be held in the cache, and several tests assert on them,
                // so they are flushed first. When no trace file exists, the empty string makes
                // every Contains check false instead of throwing.
                LoggingUtil.WriteCachedDebugLogsToTraceFile(null);
                return File.Exists(Trace) ? File.ReadAllText(Trace) : string.Empty;
            }

            public void Dispose()
            {
                // Restores by index so each field gets its own saved value back. The log folder
                // itself stays on disk.
                for (int i = 0; i < Fields.Length; i++)
                {
                    Fields[i].SetValue(null, _saved[i]);
                }
                ProductConstants.ProductAppDataFullDirectoryPath = _savedAppData;
            }
        }

        /// <summary>
        /// The full path of a named set-up failure file, as InitializationFailureMessageLogging
        /// resolves it.
        /// </summary>
        private static string Failure(string fileName) => InitializationFailureMessageLogging.GetFileFullPathName(fileName);

        [Fact]
        public void StartUpWritesMessagesCachedBeforeLoggingAndItsOwnToTheTraceFile()
        {
            using (var logging = new FreshLogging())
            {
                // FileLogging at level 10 with a 100000-byte limit, which the add-in's own set-up
                // reads during initialization.
                TestEnvironment.Configure(settings: new { LogType = "FileLogging" }, userSettings: new { TraceLevel = 10, TraceFileMaxSize = 100000 });
                // A failure file from an earlier start; the successful set-up below must delete
                // it.
                File.WriteAllText(Failure("Failure To Setup Logging.txt"), "left by an earlier start");
                // Logged before any set-up, so it is only cached, which is why no trace file
                // exists yet.
                LoggingUtil.LogError("Logged before logging was set up.");
                Assert.False(File.Exists(logging.Trace));

                // Initialization sets up logging, then logs finding the user's default address and
                // later the empty ExpDate check.
                new AddinModule(TestEnvironment.NewOutlook(), null).AddinModule_AddinInitialize(null, EventArgs.Empty);

                string trace = logging.Read();
                int cached = trace.IndexOf("Logged before logging was set up.");
                int address = trace.IndexOf("Session.CurrentUser.AddressEntry: the default email address was determined.");
                int expired = trace.IndexOf("ExpDate is empty. Exiting1...");
                // The cached message must come first, then the address message, then the ExpDate
                // message. Passing trace as the message shows the file's content when the check
                // fails.
                Assert.True(cached >= 0 && address > cached && expired > address, trace);
                Assert.False(File.Exists(Failure("Failure To Setup Logging.txt")));
            }
        }

        /// <summary>
        /// From the cases: level 0 writes the warning and the error but not debug; levels 5, 9 and
        /// 10 write all three; level -1 or log type Off writes nothing. FileLogging and
        /// EventLogAndTrace also write the trace file.
        /// </summary>
        [Theory]
        [InlineData(CustomerConfiguredLogType.Trace, 0, false, true)]
        [InlineData(CustomerConfiguredLogType.Trace, 9, true, true)]
        [InlineData(CustomerConfiguredLogType.FileLogging, 10, true, true)]
        [InlineData(CustomerConfiguredLogType.Trace, 5, true, true)]
        [InlineData(CustomerConfiguredLogType.EventLogAndTrace, 5, true, true)]
        [InlineData(CustomerConfiguredLogType.Trace, -1, false, false)]
        [InlineData(CustomerConfiguredLogType.Off, 10, false, false)]
        public void TheTraceLevelDecidesWhatReachesTheTraceFile(CustomerConfiguredLogType type, int level, bool debugWritten, bool errorWritten)
        {
            using (var logging = new FreshLogging())
            {
                logging.SetUp(level, type: type);
                LoggingUtil.LogDebug("A debug message.");
                LoggingUtil.LogWarning("A warning.");
                LoggingUtil.LogError("An error.");

                string trace = logging.Read();
                Assert.Equal(debugWritten, trace.Contains("A debug message."));
                // The warning appears as a "Log Type: Warning" entry, expected exactly when the
                // error is.
                Assert.Equal(errorWritten, trace.Contains("Log Type: Warning"));
                Assert.Equal(errorWritten, trace.Contains("An error."));
                // Only level 5 is reported as an unexpected TraceLevel value, although its
                // messages are still written.
                Assert.Equal(level == 5, trace.Contains("Unexpected Trace level value found in UserSettings.xml file. Value is 5."));
                if (debugWritten)
                {
                    Assert.True(trace.IndexOf("A debug message.") < trace.IndexOf("An error."), "Debug messages keep their place before a later error.");
                }
            }
        }

        [Fact]
        public void TheTraceFileIsRotatedAtSetUpOnlyOnceItReachesTheLimit()
        {
            using (var logging = new FreshLogging())
            {
                File.WriteAllText(logging.Trace, "old trace");
                File.WriteAllText(Path.Combine(logging.Folder, "Trace.3.txt"), "third");
                File.WriteAllText(Path.Combine(logging.Folder, "Trace - Copy.txt"), "a copy the user made");
                // 1000 bytes is far above the nine bytes of "old trace", so this set-up keeps the
                // file and appends to it.
                logging.SetUp(10, maxSize: 1000);
                LoggingUtil.LogError("Under the limit.");
                Assert.StartsWith("old trace", logging.Read());
                // The whole current content, whose length becomes the exact limit below.
                string beforeRotation = File.ReadAllText(logging.Trace);

                // With maxSize equal to the file's current length, the file has reached the limit,
                // so this set-up rotates it.
                logging.SetUp(10, maxSize: beforeRotation.Length);
                LoggingUtil.LogError("After rotation.");

                // The expected result: the rotated content sits in Trace.4.txt, Trace.3.txt is
                // untouched, and the new Trace.txt no longer holds the old text.
                Assert.Equal(beforeRotation, File.ReadAllText(Path.Combine(logging.Folder, "Trace.4.txt")));
                Assert.Equal("third", File.ReadAllText(Path.Combine(logging.Folder, "Trace.3.txt")));
                string trace = logging.Read();
                Assert.Contains("After rotation.", trace);
                Assert.DoesNotContain("old trace", trace);
            }
        }

        [Fact]
        public void MessagesCachedBeforeSetUpAreReplayedByLevelOrDroppedOrSavedAtShutdown()
        {
            using (var logging = new FreshLogging())
            {
                LoggingUtil.LogDebug("Early debug.");
                LoggingUtil.LogError("Early error.");
                // At level 0 the cached messages are replayed by level: the early debug message is
                // dropped, and the early error is written ahead of anything logged afterwards.
                logging.SetUp(0);
                LoggingUtil.LogError("Later error.");
                string trace = logging.Read();
                Assert.DoesNotContain("Early debug.", trace);
                Assert.True(trace.IndexOf("Early error.") >= 0 && trace.IndexOf("Early error.") < trace.IndexOf("Later error."), trace);
            }

            using (var logging = new FreshLogging())
            {
                LoggingUtil.LogError("Dropped when logging is off.");
                // At level -1 the cache is discarded, so the later explicit replay writes no file
                // at all.
                logging.SetUp(-1);
                LoggingUtil.EnsurePreLoggingCreationCachedMessagesGetLogged();
                Assert.Empty(Directory.GetFiles(logging.Folder));
            }

            using (var logging = new FreshLogging())
            {
                // Shutdown before set-up: with no Trace.txt and no event log the cache goes to its own file.
                // (Mono's default event log exists and takes everything; its local store starts empty.)
                string eventLogType = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
                // Sends the fallback file, Cached Message Logs.txt, into this test's folder.
                ProductConstants.ProductAppDataFullDirectoryPath = logging.Folder;
                string cachedFile = Path.Combine(logging.Folder, "Cached Message Logs.txt");
                LoggingUtil.LogWarning("Never set up.");
                try
                {
                    // Points Mono's event log at an empty local store inside the folder; the
                    // finally block puts the earlier value back for other tests.
                    Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(logging.Folder, "eventlog"));
                    LoggingUtil.EnsurePreLoggingCreationCachedMessagesGetLogged();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", eventLogType);
                }
                Assert.Contains("Never set up.", File.ReadAllText(cachedFile));

                // A later successful set-up deletes the cached-messages file left by the shutdown.
                logging.SetUp(10);
                Assert.False(File.Exists(cachedFile), "Set-up clears the file left by an earlier run.");
            }
        }

        [Fact]
        public void AFailedLoggingSetUpIsWrittenToItsFailureFileAndBadTraceSettingsAreLogged()
        {
            using (var logging = new FreshLogging())
            {
                var module = new AddinModule(TestEnvironment.NewOutlook(), TestEnvironment.UserAddress);
                string failureFile = Failure("Failure To Setup Logging.txt");
                // Deleted first, so the content checked below can only come from this call.
                File.Delete(failureFile);
                TestEnvironment.Configure(settings: new { LogType = "Loud" });
                // An unknown LogType makes set-up fail. The reason goes to the failure file, and
                // no trace file is created.
                module.SetUpLogging(string.Empty);
                Assert.Contains("The LogType setting 'Loud' in Settings.xml is not a known log type.", File.ReadAllText(failureFile));
                Assert.False(File.Exists(logging.Trace));

                // A valid type with bad values: "high" is not a number and -5 is not positive. The
                // defaults 10 and 1000000 are used instead, and each substitution is logged in the
                // trace.
                TestEnvironment.Configure(settings: new { LogType = "Trace" }, userSettings: new { TraceLevel = "high", TraceFileMaxSize = -5 });
                // The text passed in appears in the trace, and because this set-up succeeds, it
                // removes the earlier failure file.
                module.SetUpLogging("From finding the address.");
                // Written because the default level 10 includes debug messages.
                LoggingUtil.LogDebug("Debug at the default level.");

                Assert.False(File.Exists(failureFile));
                string trace = logging.Read();
                Assert.Contains("The TraceLevel setting 'high' in UserSettings.xml is not a number; using 10.", trace);
                Assert.Contains("The TraceFileMaxSize setting '-5' in UserSettings.xml is not a positive number; using 1000000.", trace);
                Assert.Contains("From finding the address.", trace);
                Assert.Contains("Debug at the default level.", trace);
            }
        }

        [Fact]
        public void UnhandledAndEventHandlerExceptionsAreLoggedWithTheirDetails()
        {
            using (var logging = new FreshLogging())
            {
                logging.SetUp(10);
                var module = new AddinModule();
                // Guard logs the exception its action throws; the expected text shows the inner
                // exception chained after "--->".
                ADXAppDomain.Guard(() => throw new InvalidOperationException("Thrown in a handler.", new FormatException("The cause.")));
                // WM_UPDATE_CONTROLS before the host is set: an Outlook 2007 code path that fails and is caught.
                module.SendMessage(Hosted.WM_UPDATE_CONTROLS);

                // The caught failure of the message handler is logged with its method name,
                // additional information and exception message.
                string trace = logging.Read();
                Assert.Contains("An Unhandled ADXAppDomain Exception has occurred.", trace);
                Assert.Contains("System.InvalidOperationException: Thrown in a handler. ---> System.FormatException: The cause.", trace);
                Assert.Contains("Method Name: AddinModule_OnSendMessage()", trace);
                Assert.Contains("Additional Information: HostMajorVersion (0) is less than OutlookVersion.OUTLOOK_2010", trace);
                Assert.Contains("Message - AddinModule.OutlookApplication access before the HostApplication has been set", trace);
            }
        }
    }
}
