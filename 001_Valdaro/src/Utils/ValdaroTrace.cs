/*
 * Wraps a single process-wide TraceSource named ValdaroClient that every ValdaroTrace object
 * writes to. The constructor taking an app data path must run once to create the source. Until
 * then, Instance hands out fresh objects whose trace methods do nothing. The source passes only
 * errors and critical events unless debug logging is on, in which case it also writes information
 * events to a log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Valdaro.Interfaces;

namespace Valdaro.Utils
{
    public class ValdaroTrace : ITrace
    {
        /// <summary>
        /// Shared by all instances, and null until the first path constructor runs.
        /// </summary>
        private static TraceSource traceSource;
        private static object TraceLock = new object();

        public static ValdaroTrace Instance
        {
            get
            {
                return new ValdaroTrace();
            }
        }

        private ValdaroTrace()
        {
        }

        public ValdaroTrace(string AppDataPath)
        {
            // Double-checked locking lets only the first construction build the source. Later
            // constructions change nothing, whatever path they are given.
            if (traceSource == null)
            {
                lock (TraceLock)
                {
                    if (traceSource == null)
                    {
                        // Create the source, give it a name and the options
                        traceSource = new TraceSource("ValdaroClient");
                        traceSource.Switch = new SourceSwitch("SourceSwitch", "Error");
                        if (ValdaroRegistry.DebugLogging)
                        {
                            try
                            {
                                // File.Create replaces any earlier log at that path. If it fails,
                                // the source keeps the Error level and gets no file listener.
                                Stream globalLogFile = File.Create(string.Format(@"{0}\ValdaroClientLog.txt", AppDataPath));
                                TextWriterTraceListener textListener = new TextWriterTraceListener(globalLogFile, "logfile");
                                textListener.TraceOutputOptions = TraceOptions.LogicalOperationStack | TraceOptions.DateTime | TraceOptions.ThreadId;
                                traceSource.Listeners.Add(textListener);
                                traceSource.Switch.Level = SourceLevels.Information;
                            }
                            catch (Exception)
                            {
                                // could not create the log file...
                            }
                        }
                        // Emitted only when debug logging has raised the level to Information.
                        traceSource.TraceInformation("Trace setup complete");
                    }
                }
            }
        }


        /// <summary>
        /// Information events pass the switch only in debug logging mode.
        /// </summary>
        public void TraceInfo(string value)
        {
            if (traceSource != null)
            {
                traceSource.TraceInformation(value);
                traceSource.Flush();
            }
        }

        private void TraceActivity(TraceEventType type, string message)
        {
            if (traceSource != null)
            {
                // One thread at a time saves, raises and restores the shared switch level.
                lock (traceSource)
                {
                    // The tracing events of interest may be disabled, so we can
                    // determine whether or not anything will be traced if we set
                    // the switch's level.
                    SourceLevels sourceLevelSetting = traceSource.Switch.Level;
                    if (sourceLevelSetting != SourceLevels.Off)
                    {
                        // Start and Stop are activity events, which the Error level filters out.
                        // Raising the level to ActivityTracing lets them through, and the saved
                        // level is restored afterwards.
                        traceSource.Switch.Level = SourceLevels.ActivityTracing;

                        traceSource.TraceEvent(type, 0, message);
                        traceSource.Flush();

                        traceSource.Switch.Level = sourceLevelSetting;
                    }
                }
            }
        }

        public void TraceStart(string message)
        {
            TraceActivity(TraceEventType.Start, message);
        }

        public void TraceStop(string message)
        {
            TraceActivity(TraceEventType.Stop, message);
        }

        /// <summary>
        /// TraceData hands the object to the listeners, and both Critical and Error events pass the
        /// default Error switch.
        /// </summary>
        public void TraceCritical(object value)
        {
            if (traceSource != null)
            {
                traceSource.TraceData(TraceEventType.Critical, 0, value);
                traceSource.Flush();
            }
        }

        public void TraceError(object value)
        {
            if (traceSource != null)
            {
                traceSource.TraceData(TraceEventType.Error, 0, value);
                traceSource.Flush();
            }
        }
    }
}
