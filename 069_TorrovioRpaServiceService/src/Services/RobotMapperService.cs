/*
 * Holds an in-memory map from robot operator IDs to robot indexes, filled during registration and
 * read when a robot is started in multi-robot mode.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RpaService.Service.Services
{
    public class RobotMapperService : IRobotMapperService
    {
        /// <summary>
        /// OrdinalIgnoreCase makes "Bot_1" and "BOT_1" the same key.
        /// </summary>
        private readonly Dictionary<string, int> mRobotIndexByOperatorId = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public void MapOperatorIdToRobotIndex(string operatorId, int robotIndex)
        {
            if (string.IsNullOrWhiteSpace(operatorId))
            {
                throw new ArgumentNullException(nameof(operatorId));
            }

            // Zero is accepted; only negative indexes are rejected.
            if (robotIndex < 0)
            {
                throw new ArgumentException($"Invalid {robotIndex}");
            }

            // Mapping an ID again replaces its earlier index.
            mRobotIndexByOperatorId[operatorId] = robotIndex;
        }

        /// <summary>
        /// Gets the index of a runtime instance using the associated robot ID (Operator User ID).
        /// </summary>
        public int GetRobotIndexByOperatorId(string operatorId)
        {
            // Unknown IDs throw rather than returning a default index.
            if (!mRobotIndexByOperatorId.TryGetValue(operatorId, out int robotIndex))
            {
                throw new Exception($"Operator ID '{operatorId}' does not have a corresponding Robot Index value.");
            }

            return robotIndex;
        }
    }
}
