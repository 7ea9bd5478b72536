/*
 * Builds a PlaybackLogModel of execution sessions from a log file. It parses the file through
 * ILogParser, then walks only the playback and exception lines in order. Tagged playback lines are
 * deserialized into session start, stop and step records. Untagged exception lines become
 * exception steps attached to the most recent processing step. The previousStep local links these
 * two paths, so exceptions must follow the step they belong to. A final pass over all sessions
 * fills in each session's duration, title and counts.
 */
namespace Torrovio.Studio.Debugging.Services.Playback
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torrovio.Core;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Models;
    using Torrovio.Core.Services;
    using Torrovio.Design;
    using Torrovio.RaltaRix;
    using Torrovio.Runtime.Core.Playback;
    using Torrovio.Shared;
    using Torrovio.Studio.Debugging.Models.Playback;
    using Torrovio.Studio.Shared.Extensions;

    [Service(typeof(IPlaybackLogParser))]
    public class PlaybackLogParser : IPlaybackLogParser
    {
        private readonly ISerializerService mSerializerService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ILogParser mLogParser;
        private readonly ILogger mLogger;

        /// <summary>
        /// A step whose Description contains this text makes the parser drop the exception step
        /// recorded just before it in the same session.
        /// </summary>
        private const string TRY_CATCH_CATCH = "Try..Catch.CATCH";

        public PlaybackLogParser(ISerializerService serializerService, IComponentInfoService componentInfoService, ILogParser logParser, ILogger logger)
        {
            mSerializerService = serializerService;
            mComponentInfoService = componentInfoService;
            mLogParser = logParser;
            mLogger = logger;
        }

        /// <summary>
        /// Throws for a null or empty file name. The parsed lines and the file header are passed
        /// back through the out parameters along with the model.
        /// </summary>
        public PlaybackLogModel Parse(string fileName, out IEnumerable<LogLineModel> logLines, out string header)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            var logModel = new PlaybackLogModel();

            // Lines are parsed at TraceLevel.Info. The complete list is kept, not just the
            // filtered lines, so the line after an exception can be read as its stack trace.
            logLines = mLogParser.ParseLog(fileName, System.Diagnostics.TraceLevel.Info, out header);

            // Set only from Execution or Data steps, and STEP lines. An exception line seen before
            // any of these is dropped.
            PlaybackStepModel previousStep = null;

            foreach (var line in logLines.Where(l => l.Category == RuntimeLoggerConsts.PLAYBACK || l.Category == RuntimeLoggerConsts.EXCEPTION))
            {
                // Splitting on a char array splits on every character of LOG_SEPARATOR. A message
                // gives exactly two parts only when exactly one such character occurs, so a
                // separator character inside the data also sends the line down the untagged path.
                var parts = line.Message.Split(PlaybackConsts.LOG_SEPARATOR.ToCharArray());

                if (parts.Length != 2)
                {
                    if (line.Category == RuntimeLoggerConsts.EXCEPTION)
                    {
                        if (previousStep != null)
                        {
                            // previousStep always comes from a session already in logModel, and
                            // session ids are only ever added once, so exactly one session
                            // matches.
                            var session = logModel.Sessions.Single(s => s.SessionId == previousStep.SessionId);

                            // The session, thread, automation and part ids are copied from the
                            // preceding step, because the raw exception message carries none of
                            // them.
                            var exceptionStep = new PlaybackExceptionStepModel
                            {
                                SessionId = previousStep.SessionId,
                                ThreadId = previousStep.ThreadId,
                                AutomationId = previousStep.AutomationId,
                                PartId = previousStep.PartId,
                                ExecutionTime = line.TimeStamp,
                                Data = line.Message,
                                LineNumber = line.LineNumber
                            };

                            // Finds this line's position in the full list, so the next line of any
                            // category can be used as its stack trace. ElementAtOrDefault gives
                            // null when the exception is the last line.
                            int index = logLines.ToList().IndexOf(line);
                            var stackLine = logLines.ElementAtOrDefault(index + 1);
                            if (stackLine != null)
                            {
                                // For a chained exception such as "A.OuterException: x --->
                                // My.Lib.InnerException: y", the second segment is chosen. Text
                                // before the first ':' gives the type name, here "
                                // My.Lib.InnerException".
                                var typenames = stackLine.Message.Split(new string[] { "--->" }, StringSplitOptions.RemoveEmptyEntries);
                                var typeString = typenames.Length > 1 ? typenames[1]?.Split(':')[0] : typenames[0]?.Split(':')[0];
                                // When Type.GetType cannot resolve the name, the last
                                // dot-separated segment is used instead. For example,
                                // "My.Lib.FooException" becomes "FooException". A resolvable name
                                // such as "System.IO.IOException" gives the type's Name,
                                // "IOException".
                                exceptionStep.Description = string.IsNullOrWhiteSpace(Type.GetType(typeString)?.Name) ? typeString.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Last() : Type.GetType(typeString)?.Name;
                                exceptionStep.StackTrace = stackLine.Message;
                            }
                            session.Steps.Add(exceptionStep);

                        }
                    }
                    else
                    {
                        // Playback lines that are not in tag/data form are logged and skipped.
                        mLogger.LogError<PlaybackLogParser>(StudioLoggerConsts.PLAYBACK, "Unexpected message format. Message: '" + line.Message + "'");
                    }
                }
                else
                {
                    // Tag and data are trimmed, so spaces around the separator don't affect tag
                    // matching or deserialization.
                    var tag = parts[0].Trim();
                    var data = parts[1].Trim();

                    if (tag == PlaybackConsts.STEP_LOG_TAG)
                    {
                        var step = mSerializerService.Deserialize<PlaybackStep>(data);
                        var stepModel = new PlaybackStepModel(step)
                        {
                            LineNumber = line.LineNumber
                        };

                        // Eclipse#BUG-254757: sometimes Executing message  falls between PlaybackConsts.START_SESSION_LOG_TAG and PlaybackConsts.STOP_SESSION_LOG_TAG.
                        // Work around is to search session from list.
                        var session = logModel.Sessions.SingleOrDefault(s => s.SessionId == step.SessionId);
                        // A step for an unknown session creates that session on the fly. Its start
                        // time is the step's own execution time, so its duration is measured from
                        // this first step.
                        if (session == null)
                        {
                            mLogger.LogWarning<PlaybackLogParser>(StudioLoggerConsts.PLAYBACK, $"Found Session step for SessionId: {step.SessionId} but session Start not found.  Creating session. Line: {line.LineNumber}");
                            session = new ExecutionSessionModel
                            {
                                SessionId = step.SessionId,
                                StartTime = step.ExecutionTime
                            };

                            logModel.Sessions.Add(session);
                        }

                        session.Steps.Add(stepModel);

                        // Tracks the latest step so that a following exception line can borrow its
                        // ids.
                        previousStep = stepModel;

                        if (!string.IsNullOrWhiteSpace(stepModel.Description) && stepModel.Description.Contains(TRY_CATCH_CATCH))
                        {
                            var stepIndex = session.Steps.IndexOf(stepModel);

                            // This reads the step added just before the catch step in this
                            // session. If that step is an exception, it is removed from the
                            // session.
                            if (session.Steps[stepIndex - 1].StepType == PlaybackStepType.Exception)
                            {
                                session.Steps.RemoveAt(stepIndex - 1);
                            }
                        }
                    }
                    else if (tag == PlaybackConsts.START_SESSION_LOG_TAG)
                    {
                        var session = mSerializerService.Deserialize<SessionStartInfo>(data);

                        // Duplicate start records are logged and ignored, so the first start time
                        // seen is kept.
                        if (!logModel.Sessions.Any(s => s.SessionId == session.SessionId))
                        {
                            var sessionModel = new ExecutionSessionModel
                            {
                                SessionId = session.SessionId,
                                StartTime = session.StartTime
                            };

                            logModel.Sessions.Add(sessionModel);
                        }
                        else
                        {
                            mLogger.LogWarning<PlaybackLogParser>(StudioLoggerConsts.PLAYBACK, $"Found Session Start for a session already added. SessionId: {session.SessionId} Line: {line.LineNumber}");
                        }
                    }
                    else if (tag == PlaybackConsts.STOP_SESSION_LOG_TAG)
                    {
                        var session = mSerializerService.Deserialize<SessionStopInfo>(data);
                        var sessionModel = logModel.Sessions.SingleOrDefault(s => s.SessionId == session.SessionId);

                        if (sessionModel != null)
                        {
                            // Duration is measured from the stored start time. For a session
                            // created from a step, that start is the first step's time and not a
                            // logged start.
                            sessionModel.Duration = session.StopTime - sessionModel.StartTime;
                            sessionModel.Completed = true;
                        }
                        else
                        {
                            mLogger.LogWarning<PlaybackLogParser>(StudioLoggerConsts.PLAYBACK, $"Found Session Stop for session with no Start. SessionId: {session.SessionId} Line: {line.LineNumber}");
                        }
                    }

                    // allow MATCHED STATUS and DETACHED STATUS logs to be parsed
                    else if (tag == PlaybackConsts.MATCHED_STATUS_LOG_TAG || tag == PlaybackConsts.DETACHED_STATUS_LOG_TAG)
                    {
                        var step = mSerializerService.Deserialize<PlaybackStep>(data);
                        var stepModel = new PlaybackStepModel(step);

                        var session = logModel.Sessions.SingleOrDefault(s => s.SessionId == step.SessionId);
                        if (session == null)
                        {
                            mLogger.LogWarning<PlaybackLogParser>(StudioLoggerConsts.PLAYBACK, $"Found Session step for SessionId: {step.SessionId} but session Start not found. Creating session. Line: {line.LineNumber}");
                            session = new ExecutionSessionModel
                            {
                                SessionId = step.SessionId,
                                StartTime = step.ExecutionTime
                            };

                            logModel.Sessions.Add(session);
                        }
                        
                        session.Steps.Add(stepModel);

                        // Matched and detached status steps are stored in the session, but they
                        // only become the anchor for later exceptions when their type is Execution
                        // or Data.
                        if (stepModel.StepType == PlaybackStepType.Execution || stepModel.StepType == PlaybackStepType.Data)
                        {
                            previousStep = stepModel;
                        }
                    }
                }
            }

            foreach (var session in logModel.Sessions)
            {
                // Sessions without a stop record take their duration from the last step's
                // ExecutionTime. They stay at the default duration when they have no steps.
                if (!session.Completed)
                {
                    var last = session.Steps.LastOrDefault();
                    if (last != null)
                    {
                        session.Duration = last.ExecutionTime - session.StartTime;
                    }
                }

                // The title comes from the first Data or Execution step. For example, automation
                // name "Main" and description "Run" give "Main.Run". Exception and status-only
                // sessions get "No Steps".
                var firstProcessingStep = session.Steps.FirstOrDefault(s => s.StepType.In(PlaybackStepType.Data, PlaybackStepType.Execution));
                if (firstProcessingStep != null)
                {
                    var automation = mComponentInfoService.GetName(firstProcessingStep.AutomationId);
                    session.Title = automation + "." + firstProcessingStep.Description;
                }
                else
                {
                    session.Title = "No Steps";
                }

                session.DataLinkCount = session.Steps.Count(s => s.StepType == PlaybackStepType.Data);
                session.EventLinkCount = session.Steps.Count(s => s.StepType == PlaybackStepType.Execution);
                // Counts distinct AutomationId and ThreadId values across every step type,
                // including exception steps, which copy these ids from their preceding step.
                session.AutomationCount = session.Steps.Select(s => s.AutomationId).Distinct().Count();
                session.ThreadCount = session.Steps.Select(s => s.ThreadId).Distinct().Count();

                // Counts steps per PartId, not consecutive runs. For example, part ids a, b, a, a
                // give groups of 3 and 1, so LongestLoop is 3. The empty check is needed because
                // Max throws on an empty sequence.
                session.LongestLoop = session.Steps.Count == 0 ? 0 : session.Steps.GroupBy(s => s.PartId).Max(g => g.Count());
            }

            return logModel;
        }
    }
}
