/*
 * Hands out unique integer ids under a lock, starting in a dynamic range above a few reserved
 * values. Ids 0, 1, 2, 3 and 100 have fixed meanings exposed by the static properties, and dynamic
 * ids begin at 1000.
 */
namespace Torrovio.Xray
{
    public class TorrovioIdGenerator
    {
        private const int MINIMUM_DYNAMIC_ID = 1000;
        private const int ROOT_ID = 1;
        private const int NOT_FOUND_ID = 2;
        private const int UNIDENTIFIED_ID = 3;
        private const int TEMP_ID = 100;

        // Invalid Id - never assigned - identifies an unidentifiable ghost
        private const int INVALID_ID = 0;

        public static int RootId => TorrovioIdGenerator.ROOT_ID;
        public static int TempId => TorrovioIdGenerator.TEMP_ID;
        public static int NotFoundId => TorrovioIdGenerator.NOT_FOUND_ID;
        public static int UnidentifiedId => TorrovioIdGenerator.UNIDENTIFIED_ID;
        public static int InvalidId => TorrovioIdGenerator.INVALID_ID;

        public static int MinimumDynamicId => TorrovioIdGenerator.MINIMUM_DYNAMIC_ID;

        /// <summary>
        /// Without Initialize the first id handed out is 1000, a value Initialize itself never
        /// sets.
        /// </summary>
        private int mNextValue = MINIMUM_DYNAMIC_ID;

        private object mLock = new object();

        /**
         * <summary>
         * Initialize the generator with a different starting value if needed. 
         * The generator will not allow values &lt;= MinimumDynamicValue
         *
         * </summary>
         * 
         * <param name="startValue">the new starting value</param>
         */
        public void Initialize(int startValue)
        {
            lock (mLock)
            {
                // Example: Initialize(500) or Initialize(1000) makes the next id 1001;
                // Initialize(2000) makes it 2000.
                if (startValue <= MinimumDynamicId)
                {
                    startValue = MinimumDynamicId + 1;
                }

                mNextValue = startValue;
            }
        }

        /**
         * <summary>
         * Request the next unique Torrovio Id value
         * 
         * This version does a lock and thus
         * is thread safe.
         * </summary>
         *
         * <returns>the next unique Torrovio Id</returns>
         */
        public int NextId
        {
            get
            {
                lock (mLock)
                {
                    // Post-increment returns the current value and then advances it, inside the
                    // lock so two callers never get the same id.
                    return mNextValue++;
                }
            }
        }
    }
}
