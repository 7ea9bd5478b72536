/*
 * Abstract base for stats records keyed by a 64-bit executing object id. It holds the total time,
 * exclusive time and execution count, and Add sums these atomically for records with the same id.
 * Subclasses supply StatType and fill the protected fields. CollectionInterval derives a half-hour
 * UTC bucket from StartTime, and ExecutionStatisticService uses it together with Status to decide
 * which records merge. The class also exposes fixed ids, names, GUID strings and their 64-bit
 * hashes for two robot states.
 */
using System;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Profiling
{
	/// <summary>
	/// Base class for accumulating execution stats.
	/// </summary>
	public abstract class ExecutionStats
	{
		/// <summary>
		/// Constant for Torrovio RPA Robot Waiting
		/// </summary>
		public const ulong TORROVIO_RPA_ROBOT_WAITING_RM_ID = 1;
		/// <summary>
		/// Constant for Torrovio RPA Robot Not Ready
		/// </summary>
		public const ulong TORROVIO_RPA_ROBOT_NOT_READY_RM_ID = 2;
		/// <summary>
		/// Constant for Torrovio RPA Robot Waiting Name
		/// </summary>
		public const string TORROVIO_RPA_ROBOT_WAITING_NAME = "Waiting";
		/// <summary>
		/// Constant for Torrovio RPA Robot Not Ready Name
		/// </summary>
		public const string TORROVIO_RPA_ROBOT_NOT_READY_NAME = "NotReady";
		/// <summary>
		/// Constant for Torrovio RPA Robot Waiting GUID String
		/// </summary>
		public const string TORROVIO_RPA_ROBOT_WAITING_GUID = "8c60dc6a-d034-4ec5-b26d-b4a35e238ccd";
		/// <summary>
		/// Constant for Torrovio RPA Robot Not Ready GUID String
		/// </summary>
		public const string TORROVIO_RPA_ROBOT_NOT_READY_GUID = "9d4622a8-98f6-443e-b813-79cf8ba7aa71";
		/// <summary>
		/// Calculated UINT64 Hash of the GUID
		/// </summary>
		public static readonly ulong TORROVIO_RPA_ROBOT_WAITING_HASH = TORROVIO_RPA_ROBOT_WAITING_GUID.To64BitHash();
		/// <summary>
		/// Calculated UINT64 Hash of the GUID
		/// </summary>
		public static readonly ulong TORROVIO_RPA_ROBOT_NOT_READY_HASH = TORROVIO_RPA_ROBOT_NOT_READY_GUID.To64BitHash();

		/// <summary>
		/// Total execution time.
		/// </summary>
		protected int mTotalExecutionTime;
		/// <summary>
		/// Exclusive execution time.
		/// </summary>
		protected int mExclusiveExecutionTime;
		/// <summary>
		/// Number of executions.
		/// </summary>
		protected int mExecutionCount;

		/// <summary>
		/// An enumeration of possible stat types.
		/// </summary>
		public enum StatTypes
		{
			/// <summary>
			/// Value indicating the Activity stat type.
			/// </summary>
			Activity,
			/// <summary>
			/// Value indicating the Automation stat type.  
			/// </summary>
			Automation,
			/// <summary>
			/// Value indicating the Torrovio Activity stat type.
			/// </summary>
			TorrovioActivity,
			/// <summary>
			/// Value indicating the System stat type.
			/// </summary>
			System
		}

		/// <summary>
		/// Protected constructor for subtypes to set their name.
		/// Args:
		/// executingObjectName: String containng Executing Object Name for which to create the stat.        
		/// </summary>
		protected ExecutionStats(string executingObjectName)
		{
			// With this constructor alone, ExecutingObjectId keeps its default of 0.
			this.ExecutingObjectName = executingObjectName;
			// Each new record counts as one execution. Merging sums the counts, so a bucket that
			// holds three merged runs reports 3.
			mExecutionCount = 1;
		}

		/// <summary>
		/// Protected constructor for subtypes to set their identity as well as their name.
		/// Args:
		///    executingObjectId: Object Id for the executing object.
		///    executingObjectName: String containing Executing Object Name for which to create the stat. 
		/// </summary>
		protected ExecutionStats(ulong executingObjectId, string executingObjectName)
			: this(executingObjectName)
		{
			this.ExecutingObjectId = executingObjectId;
		}

		/// <summary>
		/// Abstract StatType property gets the type of the stat.
		/// </summary>
		public abstract StatTypes StatType { get; }

		/// <summary>
		/// Virtual ExecutingObjectId property gets the id of the executing object.
		/// </summary>
		public virtual ulong ExecutingObjectId
		{
			get;
			protected set;
		}

		/// <summary>
		/// Virtual ExecutingObjectName property gets the name of the executing object.
		/// </summary>
		public virtual string ExecutingObjectName
		{
			get;
			protected set;
		}

		/// <summary>
		/// TotalExecutionTime property gets the total execution time.
		/// </summary>
		public int TotalExecutionTime
		{
			get
			{
				return this.mTotalExecutionTime;
			}
		}

		/// <summary>
		/// ExclusiveExecutionTime property gets execution time required for concurrency.
		/// </summary>
		public int ExclusiveExecutionTime
		{
			get
			{
				return this.mExclusiveExecutionTime;
			}
		}
		
		/// <summary>
		/// ExecutionCount property gets number of executions.
		/// </summary>
		public int ExecutionCount
		{
			get
			{
				return this.mExecutionCount;
			}
		}

		/// <summary>
		/// StartTime property gets the start time.
		/// </summary>
		public System.DateTime StartTime
		{
			get;
			protected set;
		}
		
		/// <summary>
		/// CollectionInterval property gets the half-hour interval (UTC) containing the start time.
		/// </summary>
		public System.DateTime CollectionInterval {
			get {
				// ToUniversalTime converts Local and Unspecified values from local time and leaves
				// Utc values unchanged.
				System.DateTime utcStartTime = StartTime.ToUniversalTime();
				// Minutes are floored to 0 or 30 and seconds are dropped. For example, 14:47:12
				// UTC gives 14:30:00 and 14:29:59 gives 14:00:00. The result has Kind Unspecified,
				// which DateTime.Compare ignores.
				return new DateTime(utcStartTime.Year, utcStartTime.Month, utcStartTime.Day, utcStartTime.Hour, utcStartTime.Minute >=30 ? 30 : 0, 0);
			}
		}

		/// <summary>
		/// Status property gets or sets the status.
		/// </summary>
		public string Status
		{
			get;
			// Status is part of the merge key, and two null statuses count as equal under the
			// service's == comparison.
			set;
		}
		
		/// <summary>
		/// Virtual Add method is used to add a current stat with another specified stat.
		/// </summary>
		/// <param name="statsToAdd">Stat to be added</param>
		public virtual void Add(ExecutionStats statsToAdd)
		{
			// Records for different ids are rejected before any counter is touched.
			if (!(this.ExecutingObjectId.Equals(statsToAdd.ExecutingObjectId)))
			{
				throw new ApplicationException(
						string.Format("Stats are not for the same executing object.  targetObjectId: '{0}' sourceObjectId: '{1}'", this.ExecutingObjectId, statsToAdd.ExecutingObjectId));
			}

			// Each field is added atomically, but the three additions are separate steps, so a
			// concurrent reader can see one field updated before the others.
			System.Threading.Interlocked.Add(ref this.mTotalExecutionTime, statsToAdd.TotalExecutionTime);
			System.Threading.Interlocked.Add(ref this.mExclusiveExecutionTime, statsToAdd.ExclusiveExecutionTime);
			System.Threading.Interlocked.Add(ref this.mExecutionCount, statsToAdd.ExecutionCount);
		}
	}
}
