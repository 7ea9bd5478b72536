using System.Collections.Generic;
using Torrovio.ScoutRemoting;

namespace Torrovio.Interop.Services
{
    /// <summary>
    /// Scout remoting: keeps the custom IPC message parser of each custom application.
    /// </summary>
    public interface IScoutRemotingService
    {
        /// <summary>
        /// Registers the parser for the custom IPC messages of an application; a later parser for
        /// the same application id replaces the earlier one.
        /// </summary>
        void RegisterParser(uint applicationId, IIpcCustomMessageParser parser);
    }

    /// <summary>
    /// The one scout remoting service of the process.
    /// </summary>
    public class ScoutRemotingService : IScoutRemotingService
    {
        private static readonly ScoutRemotingService mInstance = new ScoutRemotingService();

        private readonly Dictionary<uint, IIpcCustomMessageParser> mParsers = new Dictionary<uint, IIpcCustomMessageParser>();

        private ScoutRemotingService()
        {
        }

        public static ScoutRemotingService Instance
        {
            get { return mInstance; }
        }

        public void RegisterParser(uint applicationId, IIpcCustomMessageParser parser)
        {
            lock (mParsers)
            {
                mParsers[applicationId] = parser;
            }
        }
    }
}
