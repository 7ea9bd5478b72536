using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using RaltaRix.Automation;
using RaltaRix.ComponentModel;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// The interaction host of a runtime container: it keeps the interactions and their context values, and runs
    /// the activities and tasks started on it one after another on its own thread once started. Running a work
    /// item raises ActivityStarted (TaskStarted for a task) through the execution tracker and waits for the
    /// automations it starts (up to the item's maximum execution time), calls the callback registered for the
    /// activity, then raises ActivityCompleted (TaskCompleted) and PostActivityCompleted with the result.
    /// </summary>
    [Service(typeof(IInteractionHost), ServiceType.PersistentSinglePerContainer, SupportedContainers.Runtime)]
    public class InteractionHost : IInteractionHost
    {
        private const string STANDARD_ACTIVITY_TYPE = "Standard";
        private const string TASK_ACTIVITY_TYPE = "Task";

        // The context of the work done with no interaction key.
        private static readonly object NoKey = new object();

        private readonly IServiceProvider mServiceProvider;
        private readonly IExecutionTracker mExecutionTracker;
        private readonly object mLock = new object();
        private readonly List<ActivityWorkItem> mQueue = new List<ActivityWorkItem>();
        private readonly Dictionary<int, int> mPriorityFromId = new Dictionary<int, int>();
        private readonly Dictionary<object, Dictionary<string, object>> mContextFromKey = new Dictionary<object, Dictionary<string, object>>();
        private readonly List<object> mInteractionKeys = new List<object>();
        private readonly Dictionary<string, Action<ActivityWorkItem>> mCallbackFromActivityName = new Dictionary<string, Action<ActivityWorkItem>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> mImmediateActivities = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly AutoResetEvent mQueueChanged = new AutoResetEvent(false);
        private ActivityWorkItem mCurrent;
        private object mActiveKey;
        private Thread mWorker;
        private bool mStopping;
        private int mLastWorkItemId;

        public event EventHandler Started;
        public event EventHandler Initialized;
        public event EventHandler<InteractionEventArgs> InteractionStarting;
        public event EventHandler<InteractionEventArgs> InteractionStarted;
        public event EventHandler<InteractionEventArgs> InteractionClosed;
        public event EventHandler<InteractionClosingEventArgs> InteractionClosing;
        public event EventHandler<InteractionEventArgs> InteractionActivated;
        public event EventHandler InteractionListModified;
        public event EventHandler<ActivityEventArgs> ActivityStarted;
        public event EventHandler<ActivityEventArgs> ActivityCompleted;
        public event EventHandler<PostActivityCompletedEventArgs> PostActivityCompleted;
        public event EventHandler<ActivityCanceledEventArgs> ActivityCanceled;
        public event EventHandler<ActivityEventArgs> TaskStarted;
        public event EventHandler<ActivityEventArgs> TaskCompleted;
        public event EventHandler<ContextValueChangedArgs> ContextValueChanged;
        public event EventHandler ActivityQueueModified;

        public InteractionHost(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mServiceProvider = serviceProvider;
            mExecutionTracker = serviceProvider.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
            if (mExecutionTracker == null)
            {
                throw new ServiceNotAvailableException(typeof(IExecutionTracker));
            }
        }

        #region Host

        public object ActiveKey
        {
            get { return mActiveKey; }
        }

        public string ConfigurationText
        {
            get { return ConfigurationXml; }
        }

        public string ConfigurationXml
        {
            get
            {
                IInteractionManagerService service = mServiceProvider.GetService(typeof(IInteractionManagerService)) as IInteractionManagerService;
                return service == null ? string.Empty : service.GetInteractionConfigurationXml();
            }
        }

        public bool IsStarted
        {
            get { return mWorker != null; }
        }

        public void Start()
        {
            lock (mLock)
            {
                if (mWorker != null)
                {
                    return;
                }

                mStopping = false;
                mWorker = new Thread(ProcessQueue) { IsBackground = true, Name = "InteractionHost" };
                mWorker.Start();
            }

            Started?.Invoke(this, EventArgs.Empty);
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            Thread worker;
            lock (mLock)
            {
                worker = mWorker;
                mStopping = true;
                mWorker = null;
            }

            if (worker != null)
            {
                mQueueChanged.Set();
                if (worker != Thread.CurrentThread)
                {
                    worker.Join();
                }
            }
        }

        #endregion

        #region Interactions

        public void StartInteraction(object interactionKey)
        {
            StartInteraction(interactionKey, true);
        }

        public void StartInteraction(object interactionKey, bool activate)
        {
            if (interactionKey == null)
            {
                throw new ArgumentNullException("interactionKey");
            }

            InteractionStarting?.Invoke(this, new InteractionEventArgs(interactionKey));
            lock (mLock)
            {
                if (mInteractionKeys.Contains(interactionKey))
                {
                    throw new ArgumentException("An interaction with this key already exists: " + interactionKey, "interactionKey");
                }

                mInteractionKeys.Add(interactionKey);
                mContextFromKey[interactionKey] = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            }

            InteractionListModified?.Invoke(this, EventArgs.Empty);
            InteractionStarted?.Invoke(this, new InteractionEventArgs(interactionKey));
            if (activate)
            {
                ActivateInteraction(interactionKey);
            }
        }

        public void ActivateInteraction(object interactionKey)
        {
            if (!InteractionExists(interactionKey))
            {
                throw new ArgumentException("No interaction with this key exists: " + interactionKey, "interactionKey");
            }

            mActiveKey = interactionKey;
            InteractionActivated?.Invoke(this, new InteractionEventArgs(interactionKey));
        }

        public void CloseInteraction(object interactionKey, bool cancelRunningActivity)
        {
            if (!InteractionExists(interactionKey))
            {
                return;
            }

            InteractionClosing?.Invoke(this, new InteractionClosingEventArgs(interactionKey));

            List<ActivityWorkItem> toCancel;
            lock (mLock)
            {
                toCancel = mQueue.Where(w => Equals(w.InteractionKey, interactionKey)).ToList();
                if (cancelRunningActivity && mCurrent != null && Equals(mCurrent.InteractionKey, interactionKey))
                {
                    toCancel.Add(mCurrent);
                }
            }
            foreach (ActivityWorkItem workItem in toCancel)
            {
                CancelActivity(workItem.Id);
            }

            lock (mLock)
            {
                mInteractionKeys.Remove(interactionKey);
                mContextFromKey.Remove(interactionKey);
                if (Equals(mActiveKey, interactionKey))
                {
                    mActiveKey = null;
                }
            }

            InteractionListModified?.Invoke(this, EventArgs.Empty);
            InteractionClosed?.Invoke(this, new InteractionEventArgs(interactionKey));
        }

        public IEnumerable<object> GetInteractionKeys()
        {
            lock (mLock)
            {
                return mInteractionKeys.ToArray();
            }
        }

        public bool InteractionExists(object key)
        {
            lock (mLock)
            {
                return key != null && mInteractionKeys.Contains(key);
            }
        }

        #endregion

        #region Activities

        public bool ActivityWithCallbackExists(string activityName)
        {
            lock (mLock)
            {
                return activityName != null && mCallbackFromActivityName.ContainsKey(activityName);
            }
        }

        public void RegisterActivity(string activityName, Action<ActivityWorkItem> callback, bool startImmediately)
        {
            if (string.IsNullOrEmpty(activityName))
            {
                throw new ArgumentNullException("activityName");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            lock (mLock)
            {
                mCallbackFromActivityName[activityName] = callback;
                if (startImmediately)
                {
                    mImmediateActivities.Add(activityName);
                }
                else
                {
                    mImmediateActivities.Remove(activityName);
                }
            }
        }

        public int StartActivity(string activityName, Dictionary<string, object> valueFromParamName)
        {
            return StartActivity(activityName, valueFromParamName, mActiveKey, true, -1);
        }

        public int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey)
        {
            return StartActivity(activityName, valueFromParamName, interactionKey, true, -1);
        }

        public int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, int maxExecutionTime)
        {
            return StartActivity(activityName, valueFromParamName, interactionKey, true, maxExecutionTime);
        }

        public int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple)
        {
            return StartActivity(activityName, valueFromParamName, interactionKey, allowMultiple, -1);
        }

        public int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple, int maxExecutionTime)
        {
            bool now;
            lock (mLock)
            {
                now = mImmediateActivities.Contains(activityName ?? string.Empty);
            }
            return Enqueue(activityName, valueFromParamName, interactionKey, allowMultiple, maxExecutionTime, STANDARD_ACTIVITY_TYPE, now).Id;
        }

        public ActivityWorkItem StartActivityAndWait(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple, int maxExecutionTime, string activityType, out Dictionary<string, object> modifiedValues)
        {
            if (!IsStarted)
            {
                throw new ApplicationException("The interaction host is not started.");
            }

            ActivityWorkItem workItem = Enqueue(activityName, valueFromParamName, interactionKey, allowMultiple, maxExecutionTime, activityType ?? STANDARD_ACTIVITY_TYPE, true);
            workItem.WaitHandle.WaitOne();
            modifiedValues = new Dictionary<string, object>(workItem.ModifiedValues, StringComparer.OrdinalIgnoreCase);
            return workItem;
        }

        public int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName)
        {
            return StartActivityNow(activityName, valueFromParamName, mActiveKey, true, -1);
        }

        public int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, int maxExecutionTime)
        {
            return StartActivityNow(activityName, valueFromParamName, interactionKey, true, maxExecutionTime);
        }

        public int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey)
        {
            return StartActivityNow(activityName, valueFromParamName, interactionKey, true, -1);
        }

        public int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple)
        {
            return StartActivityNow(activityName, valueFromParamName, interactionKey, allowMultiple, -1);
        }

        public int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple, int maxExecutionTime)
        {
            return Enqueue(activityName, valueFromParamName, interactionKey, allowMultiple, maxExecutionTime, STANDARD_ACTIVITY_TYPE, true).Id;
        }

        public void ReprioritizeActivity(int workItemId, int newPriority)
        {
            lock (mLock)
            {
                if (!mPriorityFromId.TryGetValue(workItemId, out int priority) || priority == newPriority)
                {
                    return;
                }

                mPriorityFromId[workItemId] = newPriority;
                SortQueue();
            }
            ActivityQueueModified?.Invoke(this, EventArgs.Empty);
        }

        public ActivityStatus GetActvityStatus(int workItemId)
        {
            if (workItemId <= 0)
            {
                throw new ArgumentException("The work item ID must be greater than 0.", "workItemId");
            }

            lock (mLock)
            {
                if (mCurrent != null && mCurrent.Id == workItemId)
                {
                    return ActivityStatus.InProcess;
                }
                return mQueue.Any(w => w.Id == workItemId) ? ActivityStatus.Queued : ActivityStatus.DoesNotExist;
            }
        }

        public ActivityStatus GetActvityStatus(string activityName, object interactionKey)
        {
            lock (mLock)
            {
                if (mCurrent != null && IsSame(mCurrent, activityName, interactionKey))
                {
                    return ActivityStatus.InProcess;
                }
                return mQueue.Any(w => IsSame(w, activityName, interactionKey)) ? ActivityStatus.Queued : ActivityStatus.DoesNotExist;
            }
        }

        public void CancelActivity(int workItemId)
        {
            if (workItemId <= 0)
            {
                return;
            }

            ActivityWorkItem workItem;
            bool queued;
            lock (mLock)
            {
                workItem = mQueue.FirstOrDefault(w => w.Id == workItemId);
                queued = workItem != null;
                if (queued)
                {
                    mQueue.Remove(workItem);
                    mPriorityFromId.Remove(workItemId);
                }
                else if (mCurrent != null && mCurrent.Id == workItemId)
                {
                    workItem = mCurrent;
                }
            }

            if (workItem == null)
            {
                return;
            }

            workItem.Canceled = true;
            if (!queued && workItem.ExecutionInfo != null)
            {
                mExecutionTracker.CancelExecution(workItem.ExecutionInfo.Id);
            }

            ActivityCanceled?.Invoke(this, new ActivityCanceledEventArgs(workItem));
            if (queued)
            {
                ActivityQueueModified?.Invoke(this, EventArgs.Empty);
                PostActivityCompleted?.Invoke(this, new PostActivityCompletedEventArgs(workItem, WorkItemResult.Canceled));
                workItem.WaitHandle.Set();
            }
        }

        public ActivityWorkItem GetCurrentActivity()
        {
            return mCurrent;
        }

        public IEnumerable<ActivityWorkItemInfo> GetQueuedActivities()
        {
            lock (mLock)
            {
                return mQueue.Select(ActivityWorkItemInfo.Clone).ToArray();
            }
        }

        public T GetCurrentActivityValue<T>(string activityName, string paramName)
        {
            ActivityWorkItem current = mCurrent;
            if (current == null || !string.Equals(current.ActivityName, activityName, StringComparison.OrdinalIgnoreCase))
            {
                return default(T);
            }
            return current.GetValue(paramName, out object value) ? ConvertHelper.Convert<T>(value) : default(T);
        }

        public void SetCurrentActivityValue(string activityName, string paramName, object value)
        {
            ActivityWorkItem current = mCurrent;
            if (current != null && string.Equals(current.ActivityName, activityName, StringComparison.OrdinalIgnoreCase))
            {
                current.SetValue(paramName, value);
            }
        }

        public bool IsInteractionRequired(string activityName)
        {
            // An activity of the configuration says so with InteractionRequired="true".
            string configXml = ConfigurationXml;
            if (string.IsNullOrEmpty(configXml))
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(configXml);
            foreach (XmlNode node in doc.SelectNodes("//Activities/Activity"))
            {
                if (node.Attributes?["Name"]?.Value == activityName)
                {
                    return string.Equals(node.Attributes["InteractionRequired"]?.Value, "true", StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        #endregion

        #region Tasks

        public int StartTask(string taskName, Dictionary<string, object> valueFromParamName)
        {
            return StartTask(taskName, valueFromParamName, mActiveKey);
        }

        public int StartTask(string taskName, Dictionary<string, object> valueFromParamName, object interactionKey)
        {
            return Enqueue(taskName, valueFromParamName, interactionKey, true, -1, TASK_ACTIVITY_TYPE, false).Id;
        }

        public T GetTaskParamValue<T>(int workItemId, string paramName)
        {
            ActivityWorkItem workItem = FindWorkItem(workItemId);
            if (workItem == null || !workItem.GetValue(paramName, out object value))
            {
                return default(T);
            }
            return ConvertHelper.Convert<T>(value);
        }

        public void SetTaskParamValue(int workItemId, string paramName, object value)
        {
            FindWorkItem(workItemId)?.SetValue(paramName, value);
        }

        public List<Dictionary<string, object>> GetTaskParamNameValueList(int workItemId, string paramName)
        {
            ActivityWorkItem workItem = FindWorkItem(workItemId);
            if (workItem == null)
            {
                return new List<Dictionary<string, object>>();
            }

            lock (workItem.NameValueListFromParamName)
            {
                return workItem.NameValueListFromParamName.TryGetValue(paramName, out var rows)
                    ? new List<Dictionary<string, object>>(rows)
                    : new List<Dictionary<string, object>>();
            }
        }

        public void AddTaskListParamValues(int workItemId, string paramName, Dictionary<string, object> nameValueDictionary)
        {
            ActivityWorkItem workItem = FindWorkItem(workItemId);
            if (workItem == null)
            {
                return;
            }

            lock (workItem.NameValueListFromParamName)
            {
                if (!workItem.NameValueListFromParamName.TryGetValue(paramName, out var rows))
                {
                    rows = new List<Dictionary<string, object>>();
                    workItem.NameValueListFromParamName.Add(paramName, rows);
                }
                rows.Add(new Dictionary<string, object>(nameValueDictionary));
            }
        }

        public void ClearTaskListParamValues(int workItemId, string paramName)
        {
            ActivityWorkItem workItem = FindWorkItem(workItemId);
            if (workItem != null)
            {
                lock (workItem.NameValueListFromParamName)
                {
                    workItem.NameValueListFromParamName.Remove(paramName);
                }
            }
        }

        #endregion

        #region Context

        public void ClearContext()
        {
            ClearContext(mActiveKey);
        }

        public void ClearContext(object interactionKey)
        {
            lock (mLock)
            {
                mContextFromKey.Remove(interactionKey ?? NoKey);
            }
            ContextValueChanged?.Invoke(this, new ContextValueChangedArgs());
        }

        public bool ContextPropertyExists(string propertyName)
        {
            lock (mLock)
            {
                return GetContext(mActiveKey, false)?.ContainsKey(propertyName) == true;
            }
        }

        public T GetContextValue<T>(string propertyName)
        {
            return GetContextValue<T>(propertyName, mActiveKey);
        }

        public T GetContextValue<T>(string propertyName, object interactionKey)
        {
            object value = null;
            lock (mLock)
            {
                GetContext(interactionKey, false)?.TryGetValue(propertyName, out value);
            }
            return ConvertHelper.Convert<T>(value);
        }

        public void SetContextValue(string propertyName, object value)
        {
            SetContextValue(propertyName, value, mActiveKey);
        }

        public void SetContextValue(string propertyName, object value, object interactionKey)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            lock (mLock)
            {
                GetContext(interactionKey, true)[propertyName] = value;
            }
            ContextValueChanged?.Invoke(this, new ContextValueChangedArgs());
        }

        public string JsonSerialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Replaces each {name} of the template with the value of the context property of that name of the
        /// active interaction; a name the context does not hold is left as it is.
        /// </summary>
        public string ReplaceTokens(string template)
        {
            if (string.IsNullOrEmpty(template))
            {
                return template;
            }

            return Regex.Replace(template, @"\{([^{}]+)\}", match =>
            {
                lock (mLock)
                {
                    object value = null;
                    return GetContext(mActiveKey, false)?.TryGetValue(match.Groups[1].Value, out value) == true
                        ? Convert.ToString(value)
                        : match.Value;
                }
            });
        }

        /// <summary>
        /// Evaluates a boolean expression whose variables are context properties of the active interaction.
        /// </summary>
        public bool EvaluateBooleanExpression(string source)
        {
            BooleanExpression expression = new BooleanExpression(source, name =>
            {
                object value = null;
                lock (mLock)
                {
                    GetContext(mActiveKey, false)?.TryGetValue(name, out value);
                }
                switch (value)
                {
                    case null: return new BooleanExpression.ExpressionValue(name);
                    case bool b: return new BooleanExpression.ExpressionValue(b);
                    case int i: return new BooleanExpression.ExpressionValue(i);
                    case decimal d: return new BooleanExpression.ExpressionValue(d);
                    case double d: return new BooleanExpression.ExpressionValue((decimal)d);
                    case DateTime t: return new BooleanExpression.ExpressionValue(t);
                    default: return new BooleanExpression.ExpressionValue(Convert.ToString(value));
                }
            });
            return expression.Evaluate();
        }

        #endregion

        #region Queue

        private ActivityWorkItem Enqueue(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey,
            bool allowMultiple, int maxExecutionTime, string activityType, bool now)
        {
            if (string.IsNullOrEmpty(activityName))
            {
                throw new ArgumentNullException("activityName");
            }

            ActivityWorkItem workItem;
            lock (mLock)
            {
                if (!allowMultiple)
                {
                    workItem = mQueue.FirstOrDefault(w => IsSame(w, activityName, interactionKey));
                    if (workItem != null)
                    {
                        return workItem;
                    }
                }

                workItem = new ActivityWorkItem(activityName, ++mLastWorkItemId, interactionKey,
                    valueFromParamName == null ? null : new Dictionary<string, object>(valueFromParamName, StringComparer.OrdinalIgnoreCase),
                    maxExecutionTime, activityType);

                // Items started "now" go before the others; items of one priority keep their order.
                mPriorityFromId.Add(workItem.Id, now ? 1 : 0);
                mQueue.Add(workItem);
                SortQueue();
            }

            ActivityQueueModified?.Invoke(this, EventArgs.Empty);
            mQueueChanged.Set();
            return workItem;
        }

        private void SortQueue()
        {
            List<ActivityWorkItem> sorted = mQueue.OrderByDescending(w => mPriorityFromId[w.Id]).ThenBy(w => w.Id).ToList();
            mQueue.Clear();
            mQueue.AddRange(sorted);
        }

        private void ProcessQueue()
        {
            while (true)
            {
                ActivityWorkItem workItem = null;
                lock (mLock)
                {
                    if (mStopping)
                    {
                        return;
                    }
                    if (mQueue.Count > 0)
                    {
                        workItem = mQueue[0];
                        mQueue.RemoveAt(0);
                        mPriorityFromId.Remove(workItem.Id);
                        mCurrent = workItem;
                    }
                }

                if (workItem == null)
                {
                    mQueueChanged.WaitOne();
                    continue;
                }

                ActivityQueueModified?.Invoke(this, EventArgs.Empty);
                Run(workItem);
            }
        }

        private void Run(ActivityWorkItem workItem)
        {
            bool isTask = workItem.ActivityType == TASK_ACTIVITY_TYPE;
            WorkItemResult result = WorkItemResult.Completed;
            try
            {
                EventHandler<ActivityEventArgs> started = isTask ? TaskStarted : ActivityStarted;
                if (started != null)
                {
                    workItem.ExecutionInfo = mExecutionTracker.FireEvent(started, this, new ActivityEventArgs(workItem));
                    if (!workItem.ExecutionInfo.WaitHandle.WaitOne(workItem.MaxExecutionTime))
                    {
                        result = WorkItemResult.TimedOut;
                    }
                }

                Action<ActivityWorkItem> callback;
                lock (mLock)
                {
                    mCallbackFromActivityName.TryGetValue(workItem.ActivityName, out callback);
                }
                if (callback != null && !workItem.Canceled && result == WorkItemResult.Completed)
                {
                    callback(workItem);
                }
            }
            catch (Exception ex)
            {
                workItem.ErrorMessage = ex.Message;
                Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, $"Activity '{workItem.ActivityName}' (work item {workItem.Id}) failed: {ex.Message}");
            }

            if (workItem.Canceled)
            {
                result = WorkItemResult.Canceled;
            }

            lock (mLock)
            {
                mCurrent = null;
            }

            try
            {
                EventHandler<ActivityEventArgs> completed = isTask ? TaskCompleted : ActivityCompleted;
                if (completed != null && result == WorkItemResult.Completed)
                {
                    mExecutionTracker.FireEvent(completed, this, new ActivityEventArgs(workItem));
                }
                PostActivityCompleted?.Invoke(this, new PostActivityCompletedEventArgs(workItem, result));
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.INTERACTION_HOST, $"Completing activity '{workItem.ActivityName}' (work item {workItem.Id}) failed: {ex.Message}");
            }
            finally
            {
                workItem.WaitHandle.Set();
            }
        }

        private ActivityWorkItem FindWorkItem(int workItemId)
        {
            lock (mLock)
            {
                if (mCurrent != null && mCurrent.Id == workItemId)
                {
                    return mCurrent;
                }
                return mQueue.FirstOrDefault(w => w.Id == workItemId);
            }
        }

        private static bool IsSame(ActivityWorkItemInfo workItem, string activityName, object interactionKey)
        {
            return string.Equals(workItem.ActivityName, activityName, StringComparison.OrdinalIgnoreCase) && Equals(workItem.InteractionKey, interactionKey);
        }

        // Called under mLock.
        private Dictionary<string, object> GetContext(object interactionKey, bool create)
        {
            object key = interactionKey ?? NoKey;
            if (!mContextFromKey.TryGetValue(key, out var context) && create)
            {
                context = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                mContextFromKey.Add(key, context);
            }
            return context;
        }

        #endregion
    }
}
