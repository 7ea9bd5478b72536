/*
 * Exception base that records where and as whom it was created: local time, machine name, app
 * domain, thread principal name and Windows account name, all captured in the constructor. Callers
 * can attach name/value pairs through AdditionalInformation. ToString lays all of this out as a
 * labelled multi-line report, followed by the stack trace and the inner exception's own text. Each
 * environment lookup is guarded separately, so a denied or failing lookup stores a readable
 * message in that field and construction still succeeds.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Security.Principal;
using Torrovio.Exceptions;
using System.Collections.Specialized;

namespace Torrovio.Exceptions
{
    [Serializable]
    public class BaseApplicationException : ApplicationException
    {
        private String mMachineName;
        private String mAppDomainName;
        private String mThreadIdentity;
        private String mWindowsIdentity;
        private DateTime mCreatedDateTime;
        /// <summary>
        /// Because it always exists, callers can add entries without a null check; ToString prints
        /// the section only when it holds at least one entry.
        /// </summary>
        private NameValueCollection mAdditionalInformation = new NameValueCollection(); //now instantiated by default

        #region Constructors
        public BaseApplicationException() : base()
        {
            InitializeEnvironmentInformation(); //initialize the publicly available properties that provide environment information
        }

        public BaseApplicationException(String message) : base(message)
        {
            InitializeEnvironmentInformation(); //initialize the publicly available properties that provide environment information
        }

        public BaseApplicationException(String message, Exception inner) : base(message, inner)
        {
            InitializeEnvironmentInformation(); //initialize the publicly available properties that provide environment information
        }


        #endregion

        #region Methods

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Exception Type: {0}{1}", this.GetType().FullName, Environment.NewLine);
            sb.AppendFormat("Message       : {0}{1}", this.Message, Environment.NewLine);
            // The time is local and taken at construction, so it marks when the object was made,
            // not when it was thrown.
            sb.AppendFormat("Time Stamp    : {0}{1}", mCreatedDateTime, Environment.NewLine);
            sb.AppendFormat("Source        : {0}{1}", this.Source, Environment.NewLine);
            // TargetSite and StackTrace are null until the exception has been thrown, and then
            // print as empty.
            sb.AppendFormat("Method        : {0}{1}", this.TargetSite, Environment.NewLine);
            sb.AppendFormat("{0}", Environment.NewLine);
            sb.AppendFormat("Machine Name: {0}{1}", mMachineName, Environment.NewLine);
            sb.AppendFormat("Assembly Name: {0}{1}", this.GetType().AssemblyQualifiedName, Environment.NewLine);
            sb.AppendFormat("Application Domain Name: {0}{1}", mAppDomainName, Environment.NewLine);
            sb.AppendFormat("Thread Identity: {0}{1}", mThreadIdentity, Environment.NewLine);
            sb.AppendFormat("Windows Identity: {0}{1}", mWindowsIdentity, Environment.NewLine);

            //dump the additional information, if any, that was provided
            if (mAdditionalInformation.Count > 0)
            {
                sb.AppendFormat("{0}Additional Exception Info:", Environment.NewLine);
                // Enumerating a NameValueCollection yields its keys, and Get joins all values of a
                // key with commas.
                foreach (string k in mAdditionalInformation)
                {
                    sb.AppendFormat("{0} {1}: {2}", Environment.NewLine, k, mAdditionalInformation.Get(k));
                }
                sb.AppendFormat("{0}", Environment.NewLine);
            }

            // The {0} appears twice so the label ends its line and the trace starts on the next
            // one.
            sb.AppendFormat("{0}Stack Trace: {0}{1}", Environment.NewLine, this.StackTrace);

            if (this.InnerException != null)
            {
                // The inner exception's full ToString is embedded, so a chain of these exceptions
                // prints each report in turn.
                sb.AppendFormat("{0}{0}Inner Exception Information{0}{0}{1}", Environment.NewLine, this.InnerException.ToString());
            }

            return sb.ToString();
        }
        #endregion

        #region Properties
        public String MachineName
        {
            get
            {
                return mMachineName;
            }
        }

        public DateTime CreatedDateTime
        {
            get
            {
                return mCreatedDateTime;
            }
        }

        public String AppDomainName
        {
            get
            {
                return mAppDomainName;
            }
        }

        public String ThreadIdentityName
        {
            get
            {
                return mThreadIdentity;
            }
        }

        public String WindowsIdentityName
        {
            get
            {
                return mWindowsIdentity;
            }
        }

        public NameValueCollection AdditionalInformation
        {
            get
            {
                return mAdditionalInformation;
            }
        }
        #endregion

        /// <summary>
        /// Each field has its own try block so one failed lookup does not stop the rest:
        /// SecurityException stores the denied message, and any other failure stores the generic
        /// one.
        /// </summary>
        private void InitializeEnvironmentInformation()
        {
            try
            {
                mCreatedDateTime = DateTime.Now;
            }
            catch
            {
                // MinValue stands for a time that could not be read.
                mCreatedDateTime = DateTime.MinValue;
            }

            try
            {
                mMachineName = System.Environment.MachineName;
            }
            catch (SecurityException)
            {
                mMachineName = "Permission to access this information has been denied.";
            }
            catch
            {
                mMachineName = "Information could not be accessed.";
            }

            try
            {
                // With no current principal, the ?. operator leaves the field null instead of
                // throwing; a principal whose Identity is null still throws and gets the generic
                // message.
                mThreadIdentity = System.Threading.Thread.CurrentPrincipal?.Identity.Name;
            }
            catch (SecurityException)
            {
                mThreadIdentity = "Permission to access this information has been denied.";
            }
            catch
            {
                mThreadIdentity = "Information could not be accessed.";
            }

            try
            {
                // On platforms without Windows identities this call throws, and the generic
                // message is stored.
                mWindowsIdentity = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            }
            catch (SecurityException)
            {
                mWindowsIdentity = "Permission to access this information has been denied.";
            }
            catch
            {
                mWindowsIdentity = "Information could not be accessed.";
            }

            try
            {
                mAppDomainName = System.AppDomain.CurrentDomain.FriendlyName;
            }
            catch (SecurityException)
            {
                mAppDomainName = "Permission to access this information has been denied.";
            }
            catch
            {
                mAppDomainName = "Information could not be accessed.";
            }

        }
    }
}
