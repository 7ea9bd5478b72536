/*
 * Registry of robot activities keyed by activity name, with names compared case-insensitively.
 * Several activities can share a name; they are kept in registration order, and lookups return the
 * earliest one still registered. Every member locks the same dictionary, so registration and
 * lookup can run on different threads.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;

namespace RaltaRix.Interactions.Robotics
{
    [Service(
       typeof(IRobotActivityManager),
       ServiceType.PersistentSinglePerContainer,
       SupportedContainers.Runtime)]
    public class RobotActivityManager : IRobotActivityManager
    {
        /// <summary>
        /// OrdinalIgnoreCase makes "Run" and "RUN" share one list.
        /// </summary>
        private readonly Dictionary<string, List<IRobotActivity>> mActivitiesFromName = new Dictionary<string, List<IRobotActivity>>(StringComparer.OrdinalIgnoreCase);

        public void RegisterActivity(IRobotActivity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            lock(mActivitiesFromName)
            {
                if (!mActivitiesFromName.TryGetValue(activity.ActivityName, out List<IRobotActivity> activities))
                {
                    // If this is the first time we added an activity with this name, create a list for it.
                    activities = new List<IRobotActivity>() { activity };
                    mActivitiesFromName.Add(activity.ActivityName, activities);
                }
                else
                {
                    // Registering the same instance twice is ignored, so a single
                    // UnregisterActivity call removes it.
                    if (!activities.Contains(activity))
                    {
                        activities.Add(activity);
                    }
                } 
            }
        }

        public void UnregisterActivity(IRobotActivity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException(nameof(activity));
            }

            lock (mActivitiesFromName)
            {
                // Unregistering an activity whose name is unknown does nothing.
                if (!mActivitiesFromName.TryGetValue(activity.ActivityName, out List<IRobotActivity> activities))
                {
                    return;
                }

                activities.Remove(activity);
                // Emptied lists are dropped, so the name stops counting as registered.
                if (activities.Count == 0)
                {
                    // We just removed the last activity that corresponded to this name. Remove its list from the activities dictionary.
                    mActivitiesFromName.Remove(activity.ActivityName);
                }
            }
        }

        public bool IsActivityRegistered(string activityName)
        {
            if (activityName == null)
            {
                throw new ArgumentNullException(nameof(activityName));
            }

            lock (mActivitiesFromName)
            {
                // GetActivity takes the same lock again. C# locks are reentrant on the same
                // thread, so this does not block.
                return GetActivity(activityName) != null;
            }
        }

        public IRobotActivity GetActivity(string activityName)
        {
            if (activityName == null)
            {
                throw new ArgumentNullException(nameof(activityName));
            }

            lock (mActivitiesFromName)
            {
                // Example: registering A and then B under "Run" makes lookups return A. After A is
                // unregistered, B moves to index 0 and is returned instead.
                if (!mActivitiesFromName.TryGetValue(activityName, out List<IRobotActivity> activities))
                {
                    return null;
                }

                if (activities == null || activities.Count == 0)
                {
                    return null;
                }

                // Each time we register a new activity with a name, we add it to the end of the list for that activity name.
                // By taking the first activity from the list, it means we always take the activity that was registered first.
                return activities[0];
            }
        }
    }
}
