namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// A basic stopwatch service with start/stop semantics based on stopwatch ids.
    /// </summary>
    public interface IStopwatchService
    {
        #region Method Definitions

        /// <summary>
        /// Create a stopwatch.
        /// </summary>
        /// <returns>The new stopwatch id.</returns>
        long CreateStopwatch();

        /// <summary>
        /// Start the stopwatch.
        /// </summary>
        /// <param name="stopwatchId">The id of the stopwatch to start.</param>
        void Start(long stopwatchId);

        /// <summary>
        /// Stop the stopwatch.
        /// </summary>
        /// <param name="stopwatchId">The id of the stopwatch to stop.</param>
        void Stop(long stopwatchId);

        /// <summary>
        /// Reset the specified stopwatch.  Current time elapsed will go to 0.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If stopwatchId is not a valid valid.</exception>
        /// <param name="stopwatchId">The id of the stopwatch.</param>
        void Reset(long stopwatchId);

        /// <summary>
        /// Get the elapsed time of the stopwatch in milliseconds.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If stopwatchId is not a valid valid.</exception>
        /// <param name="stopwatchId">The id of the stopwatch.</param>
        /// <returns>The total amount of time the stopwatch has been running.</returns>
        long ElapsedMilliseconds(long stopwatchId);
        #endregion
    }
}
