/*
 * Carries an application name to handlers of application events and declares
 * ApplicationControlHandler, a delegate that receives these arguments alone. The name has a public
 * setter, so any code holding the instance can replace it after construction.
 */
using System;

namespace RaltaRix.Adapters
{
    //-------------------------------------------------------
	/// <summary>
	/// Arguments for the application events.
	/// </summary>
	public class ApplicationControlEventArgs : EventArgs
    {
        //-------------------------------------------------------
		/// <summary>
		/// Initializes new instance of <see cref="ApplicationControlEventArgs"/> class.
		/// </summary>
		/// <param name="applicationName">applicationName</param>
		public ApplicationControlEventArgs(string applicationName)
        {
            mApplicationName = applicationName;
        }

		//-------------------------------------------------------
		/// <summary>
		/// Gets or sets a application name.
		/// </summary>
		/// <value>Gets or sets a application name</value>
		public string ApplicationName
        {
            get { return mApplicationName; }
            set { mApplicationName = value; }
        }

        private string mApplicationName;
    }
}

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Unlike the EventHandler pattern, no sender parameter is passed; handlers get only the
	/// arguments object.
	/// </summary>
	public delegate void ApplicationControlHandler(ApplicationControlEventArgs args);
}
