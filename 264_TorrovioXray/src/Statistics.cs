/*
 * Single shared set of counters for ghosts, new ghosts, containers, attribute eliminations and
 * solves.
 */
namespace Torrovio.Xray
{
    public class Statistics
    {
        #region Construction

        /// <summary>
        /// The private constructor leaves Instance as the only object.
        /// </summary>
        private Statistics() { }

        public static Statistics Instance { get; } = new Statistics();

        #endregion
        #region SerializableGhostCount

        /// <summary>
        /// new int() is 0, so each counter starts at zero; updates are plain property sets with no
        /// locking.
        /// </summary>
        public int TotalGhosts { get; set; } = new int();
        public int TotalNewGhosts { get; set; } = new int();

        #endregion SerializableGhostCount

        #region SerializableContainerCount

        public int TotalContainers { get; set; } = new int();

        #endregion SerializableContainerCount

        #region SerializableAttributeEliminationCounts

        public int TotalAttributeEliminations { get; set; } = new int();

        #endregion SerializableAttributeEliminationCounts

        #region SerializableTotalSolvesCount

        public int TotalSolves { get; set; } = new int();

        #endregion SerializableTotalSolvesCount
    }
}
