using System;

namespace RaltaRix.Server.Events {

	/// <summary>
	/// ProcessDefinition class.
	/// </summary>
	[Serializable]
	public class ProcessDefinition : IProcess
	{
		/// <summary>
		/// Process key for the agent.
		/// </summary>
		private Guid mProcessKey = Guid.Empty;

		/// <summary>
		/// Process name for the agent.
		/// </summary>
		private string mProcessName = string.Empty;

		/// <summary>
		/// Process description for the agent.
		/// </summary>
		private string mProcessDescription = string.Empty;

		/// <summary>
		/// Instantiates a new ProcessDefinition.
		/// </summary>
		public ProcessDefinition() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessDefinition"/> class.
		/// </summary>
		/// <param name="processName">Name of the process.</param>
		/// <param name="processDescription">Description of the process.</param>
		/// <param name="processKey">The process key.</param>
		public ProcessDefinition(string processName, string processDescription, Guid processKey)
		{
			// The setters accept null, so only the parameterless constructor guarantees an empty
			// name and description rather than null.
			this.ProcessName = processName;
			this.ProcessDescription = processDescription;
			this.ProcessKey = processKey;
		}

		#region Properties

		/// <summary>
		/// Gets or sets the process key.
		/// </summary>
		/// <value>The process key.</value>
		public Guid ProcessKey
		{
			get
			{
				return mProcessKey;
			}
			set
			{
				mProcessKey = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the process.
		/// </summary>
		/// <value>The name of the process.</value>
		public string ProcessName
		{
			get
			{
				return mProcessName;
			}
			set
			{
				mProcessName = value;
			}
		}

		/// <summary>
		/// Gets or sets the description of the process.
		/// </summary>
		/// <value>The description of the process.</value>
		public string ProcessDescription
		{
			get
			{
				return mProcessDescription;
			}
			set
			{
				mProcessDescription = value;
			}
		}

		#endregion Properties

		#region Overrides
		public override string ToString()
		{
			// The name is used as the display text. It is empty for a default instance and null
			// when null was assigned.
			return this.ProcessName;
		}

		#endregion Overrides
	}
}
