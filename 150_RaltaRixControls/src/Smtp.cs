/*
 * Builds and sends one email through MailKit from values set on its properties: From and FromName,
 * a semicolon-separated To list, Subject, a plain or HTML Body, and files queued by AddAttachment.
 * Send checks the server name, turns the current values into a MimeMessage, connects,
 * authenticates when a user name or password is set, sends and disconnects. It then disposes the
 * attachment streams carried by the message. Queued attachments keep their files open from
 * AddAttachment until a message takes them over, or until Reset or Dispose releases them.
 */
using System;
using System.Drawing;
using System.Security;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using System.Windows.Forms;
using Torrovio.RaltaRix;
using RaltaRix.Utils.Extensions;
using MimeKit;
using MailKit.Security;
using MailKit.Net.Smtp;
using System.Collections.Generic;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Provides low level access to the MailKit namespace.
	/// </summary>
	[ToolboxItemFilter("RaltaRix.Automation.Automator",ToolboxItemFilterType.Require),
	ToolboxBitmap(typeof(Smtp),"SMTP.bmp")]
	public class Smtp:Component,ISensitiveControl
	{
		#region Data Members
        //a flag indicating whether the body of the email is HTML
        private bool mIsBodyHtml;
        /// <summary>
        /// Email attachments.
        /// </summary>
        private List<MimePart> mAttachments = new List<MimePart> ( );
        //the default port
        private const int DEFAULT_PORT = 25;
        //Used to deducate a sending identity
        private string mFromName = string.Empty;
        //The name of the Smtp server to which the message is sent
        private string mSmtpServerName = string.Empty;
        //The Smtp UserName, if required, for authentication for connecting to the SMTP server.
        private string mSmtpUserName = string.Empty;
        //The Smtp UserPassword, if required, for authentication for connecting to the SMTP server.
        private SecureString mSmtpUserPassword = new SecureString ();
        //The port number of the Smtp server
        private int mSmtpServerPort = 25;
        //The email From
        private string mFrom = string.Empty;
        //The email To
        private string mTo = string.Empty;
        //The email subject
        private string mSubject = string.Empty;
        //The body of the email 
        private string mBody = string.Empty;
        //the contained components
		private System.ComponentModel.Container components;		
 
		#endregion
		#region Constructors
		/// <summary>
		/// Constructs an instance of the <see cref="Smtp"/>.
		/// </summary>
		/// <param name="container">An <see cref="IContainer"/> for the <see cref="Smtp"/> object.</param>
		public Smtp(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			// Both constructors create the components container that Dispose later releases.
			// Registering with the container means disposing that container also disposes this
			// component.
			InitializeComponent();
		}

		/// <summary>
		/// Creates an instance of the <see cref="Smtp"/> class.
		/// </summary>
		public Smtp()
		{
			InitializeComponent();
		}
		#endregion
		#region Methods

        /// <summary>
        /// Releases the resources used by the <see cref="Smtp"/>.
        /// </summary>
        protected override void Dispose ( bool disposing )
        {
            // Files opened by AddAttachment but never sent are still held open through
            // mAttachments, so their streams are closed here.
            if ( disposing )
                ReleaseAttachments ( mAttachments );
            if ( disposing && components != null )
                components.Dispose ();
            base.Dispose ( disposing );
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void InitializeComponent ( )
        {
            this.components = new System.ComponentModel.Container ();
        }//InitializeComponent -
		#endregion
		#region ISmtp members
        /// <summary>
        /// DefaultValue matches the empty-string field initialisers, so the designer does not
        /// persist unchanged values.
        /// </summary>
        [DefaultValue("")]
		/// <summary>
		/// Gets or sets the from address.
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string From
		{
			get{return mFrom;}
			set{mFrom = value;}
		}

        [DefaultValue("")]
        /// <summary>
        /// Gets or sets the To address. To specify more than one address, separate the addresses with a semi-colon.
        /// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string To
		{
			get{return mTo;}
			// Kept as one string; it is only split into recipients when a message is built.
			set{mTo = value;}
		}

        [DefaultValue("")]
        /// <summary>
        /// Gets or sets the email subject line.
        /// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string Subject
		{
			get{return mSubject;}
			set{mSubject = value;}
		}

        [DefaultValue("")]
        /// <summary>
        /// Gets or sets the email's body.
        /// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string Body
		{
			get{return mBody;}
			set{mBody = value;}
		}

        [DefaultValue(false)]
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public bool IsBodyHtml
        {
            // Picks the text subtype, html or plain, that CreateMimeMessage uses for Body.
            get { return mIsBodyHtml; }
            set { mIsBodyHtml = value; }
        }

		/// <summary>
		/// Gets or sets the display name for the <see cref="From"/> address.
		/// </summary>
        [DefaultValue("")]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string FromName
		{
			get{return mFromName;}
			set{mFromName = value;}
		}

		/// <summary>
		/// Gets or sets the Smtp server name.
		/// </summary>
        [DefaultValue("")]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string SmtpServerName
		{
			// Required by Send. An empty value makes Send throw before any message is built.
			get{return mSmtpServerName;}
			set{mSmtpServerName = value;}
		}

		/// <summary>
		/// Gets or sets the Smtp user name.
		/// </summary>
        [DefaultValue("")]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public string SmtpUserName
		{
			get{return mSmtpUserName;}
			set{mSmtpUserName = value;}
		}

		/// <summary>
		/// Gets or sets the Smtp user password.
		/// </summary>
        [DefaultValue("")]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        [Sensitive]
		public string SmtpUserPassword
        {
            // The null-conditional operator covers a null backing field; the field starts as an
            // empty SecureString and Reset recreates one.
            get { return mSmtpUserPassword?.FromSecureString ( ); }
			set
            {
				// The old SecureString is disposed before being replaced, so its protected buffer
				// is freed at once instead of being left for the finalizer.
				mSmtpUserPassword?.Dispose ( );
                mSmtpUserPassword = value.ToSecureStringAllowEmpty ( );
            }
        }

		/// <summary>
		/// Gets or sets the Smtp server port.
		/// </summary>
        [DefaultValue(DEFAULT_PORT)]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
		public int SmtpServerPort
		{
			// Starts at DEFAULT_PORT (25), and Reset restores the same value.
			get{return mSmtpServerPort;}
			set{mSmtpServerPort = value;}
		}

        /// <summary>
        /// Flags this component as inherently sensitive.
        /// </summary>
        public bool InherentlySensitive => true;
        /// <summary>
        /// Sends the configured message using the underlying transport.
        /// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public void Send ( )
        {
            //check preconditions
            if ( string.IsNullOrEmpty ( mSmtpServerName ) )
            {
                // Checked before the message is built, so a missing server name fails while the
                // queued attachments stay in mAttachments untouched.
                throw new Exception ( "SMTP Server not specified" );
            }//if
            //create a new mime message
            MimeMessage mimeMessage = CreateMimeMessage ( );
            // From here the message owns the attachment streams, because CreateMimeMessage moved
            // them out of mAttachments. The finally disposes them whether connecting,
            // authenticating or sending fails.
            try
            {
            //create smtp client
            using ( SmtpClient smtpClient = new SmtpClient ( ) )
            {
                //Connect to SMTP server with the specified port and security options
                smtpClient.Connect ( mSmtpServerName , mSmtpServerPort , MailKit.Security.SecureSocketOptions.StartTlsWhenAvailable );   
                //Authenticate
                if ( !string.IsNullOrEmpty ( SmtpUserName ) || !string.IsNullOrEmpty ( SmtpUserPassword ) )
                {
                    // StartTlsWhenAvailable can leave the connection unencrypted when the server
                    // offers no STARTTLS. Credentials are then refused rather than sent, and the
                    // exception still passes through the finally that releases the streams.
                    if ( !smtpClient.IsSecure )
                    {
                        throw new Exception ( "Secure connection not available for authentication" );
                    }//if
                    // Runs when either value is set. A user name with an empty password, for
                    // example, still authenticates, with an empty password.
                    smtpClient.Authenticate ( SmtpUserName , SmtpUserPassword );
                }//if
                //Clone the current FormatOptions
                MimeKit.FormatOptions formatOptions = MimeKit.FormatOptions.Default.Clone ( );
                //if the SMTP server supports UTF8
                if ( smtpClient.Capabilities.HasFlag ( SmtpCapabilities.UTF8 ) )
                {
                    //Set UTF8 flag to true
                    formatOptions.International = true;
                }//if
                //send mail with options
                smtpClient.Send ( formatOptions , mimeMessage );
                //Disconnect SMTP client
                smtpClient.Disconnect ( true );
            }//using
            }//try
            finally
            {
                // BodyParts covers the parts inside nested multipart bodies as well, so every
                // attachment stream of the message is reached; the cast in ReleaseAttachments
                // skips entities that are not MimePart.
                ReleaseAttachments ( mimeMessage.BodyParts );
            }//finally
		}//Send -
        /// <summary>
        /// Sends the configured message using the underlying transport.
        /// </summary>
        /// <param name="option">The <see cref="SecureSocketOptions"/>.</param>
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public void Send ( SecureSocketOptions option )
        {
            //check preconditions
            if ( string.IsNullOrEmpty ( mSmtpServerName ) )
            {
                // Follows the same order as the parameterless Send, but the caller picks the
                // socket security, such as SslOnConnect for a port that uses TLS from the start.
                throw new Exception ( "SMTP Server not specified" );
            }//if
             //create a new mime message
            MimeMessage mimeMessage = CreateMimeMessage ( );
            try
            {
            //create smtp client
            using ( SmtpClient smtpClient = new SmtpClient ( ) )
            {
                //Connect to SMTP server with the specified port and security options
                smtpClient.Connect ( mSmtpServerName , mSmtpServerPort , option );   
                //Authenticate
                if ( !string.IsNullOrEmpty ( SmtpUserName ) || !string.IsNullOrEmpty ( SmtpUserPassword ) )
                {
                    smtpClient.Authenticate ( SmtpUserName , SmtpUserPassword );
                }//if
                //Clone the current FormatOptions
                MimeKit.FormatOptions formatOptions = MimeKit.FormatOptions.Default.Clone ( );
                //if the SMTP server supports UTF8
                if ( smtpClient.Capabilities.HasFlag ( SmtpCapabilities.UTF8 ) )
                {
                    //Set UTF8 flag to true
                    formatOptions.International = true;
                }//if
                //send mail with options
                smtpClient.Send ( formatOptions , mimeMessage );
                //Disconnect SMTP client
                smtpClient.Disconnect ( true );
            }//using
            }//try
            finally
            {
                // Releases the streams the message took from mAttachments, on success or failure.
                ReleaseAttachments ( mimeMessage.BodyParts );
            }//finally
        }//Send -

        /// <summary>
        /// Adds a file to attach to the outgoing message.
        /// </summary>
        /// <param name="filename">File to attach to the outgoing email message.</param>
        /// <exception cref="System.ArgumentNullException">filename is null.</exception>
        /// <exception cref="System.IO.FileNotFoundException">File specified in filename was not found.</exception>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public void AddAttachment ( string filename )
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if ( string.IsNullOrEmpty ( filename ) )
            {
                throw new ArgumentNullException ( "filename" );
            }//if
            // Checked up front so a bad path fails when the attachment is added, not later during
            // Send.
            if ( !System.IO.File.Exists ( filename ) )
            {
                throw new System.IO.FileNotFoundException ( "Attachment file not found" , filename );
            }//if
            //create a new attachment
            MimePart attachment = new MimePart ( );
            //file stream
            attachment.Content = new MimeContent ( System.IO.File.OpenRead ( filename ) );
            //attachment
            attachment.ContentDisposition = new ContentDisposition ( "attachment" );

            // Base64 lets binary file content pass through mail transports that only carry text.
            attachment.ContentTransferEncoding = ContentEncoding.Base64;

            // Only the name part is sent, so a path such as C:\Reports\q1.pdf is attached as
            // q1.pdf and the local folder never appears in the message.
            attachment.FileName = System.IO.Path.GetFileName ( filename );
            //attachment
            attachment.IsAttachment = true;
            //add to attachments collection
            mAttachments.Add ( attachment );
        }//AddAttachment -
		#endregion

        /// <summary>
        /// Resets the <see cref="Smtp"/> values.
        /// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public void Reset ( )
        {
            // Returns every setting to its field initialiser, so the component behaves as if newly
            // constructed.
            mFromName = string.Empty;
            mSmtpServerName = string.Empty;
            mSmtpUserName = string.Empty;
            // Disposed before being replaced so the old protected buffer is freed; the new empty
            // SecureString keeps the field non-null, as it was at construction.
            mSmtpUserPassword?.Dispose ( );
            mSmtpUserPassword = new SecureString ();
            mSmtpServerPort = DEFAULT_PORT;
            mFrom = string.Empty;
            mTo = string.Empty;
            mSubject = string.Empty;
            mBody = string.Empty;
            mIsBodyHtml = false;
            // Streams are closed before the list is cleared, because clearing alone would drop the
            // references while leaving the files open.
            ReleaseAttachments ( mAttachments );
            mAttachments.Clear ( );
        }//Reset -

        /// <summary>
        /// Resets the <see cref="Smtp"/> values.
        /// </summary>
        /// <param name="preserveServerAndSender">if set to <c>true</c> does not reset server properties.</param>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Published)]
        public void Reset ( bool preserveServerAndSender )
        {
            // True keeps From, FromName, the server name, port, user name and password for the
            // next message, and clears only the recipients, content and attachments.
            if ( preserveServerAndSender )
            {
                mTo = string.Empty;
                mSubject = string.Empty;
                mBody = string.Empty;
                mIsBodyHtml = false;
                ReleaseAttachments ( mAttachments );
                mAttachments.Clear ( );
            }//if
            else
            {
                Reset ( );
            }//if - else
        }//Reset -

		#region Utility

        /// <summary>
        /// Creates the MIME message.
        /// </summary>
        /// <returns></returns>
        private MimeMessage CreateMimeMessage ( )
        {
            //create a new mailItem
            MimeMessage mimeMessage = new MimeMessage ( );
            //set the subject
            mimeMessage.Subject = mSubject;
            //set the from
            ProcessFromDetails ( mimeMessage );
            //set the to
            ProcessToDetails ( mimeMessage );
            //build the body
            if ( mIsBodyHtml )
            {
                // The subtype alone decides between text/html and text/plain; the same mBody
                // string is used either way.
                mimeMessage.Body = new TextPart ( "html" )
                {
                    Text = mBody
                };
            }//if
            else
            {
                mimeMessage.Body = new TextPart ( "plain" )
                {
                    Text = mBody
                };
            }//if - else
            //check whether we have any attachments
            foreach ( var attachment in mAttachments )
            {
                // Each attachment wraps the current body in a new multipart/mixed, so attachments
                // nest. With files A and B, the body becomes mixed(mixed(text, A), B).
                var multipart = new Multipart ( "mixed" );
                multipart.Add ( mimeMessage.Body );
                multipart.Add ( attachment );
                //add as the body
                mimeMessage.Body = multipart;
            }//for
            
            // Clearing hands the streams over to the returned message. Send disposes them through
            // the message's body parts, so they are no longer released through mAttachments.
            mAttachments.Clear ( );

            return mimeMessage;
        }//CreateMimeMessage -

        /// <summary>
        /// Processes the To details.
        /// </summary>
        /// <param name="mimeMessage">The MimeMessage.</param>
        /// <exception cref="Exception">To address not specified</exception>
        private void ProcessToDetails ( MimeMessage mimeMessage )
        {            
            // The message is new, so this only guarantees the To list holds just the addresses
            // parsed below.
            mimeMessage.To.Clear ( );

            if ( string.IsNullOrEmpty ( mTo ) )
            {
                throw new Exception ( "To address not specified" );
            }

            InternetAddress address;

            string [ ] items = mTo.Split ( ';' );
            foreach ( var item in items )
            {
                if ( string.IsNullOrWhiteSpace ( item ) )
                {
                    continue;
                }//if
                InternetAddress.TryParse ( item.Trim ( ) , out address );
                mimeMessage.To.Add ( address );
            }
        }//ProcessToDetails -

        /// <summary>
        /// Processes the From details.
        /// </summary>
        /// <param name="mimeMessage">The MimeMessage.</param>
        /// <exception cref="Exception">
        /// From address not specified.
        /// </exception>
        private void ProcessFromDetails ( MimeMessage mimeMessage )
        {

            mimeMessage.From.Clear ( );

            // From is checked before parsing. FromName alone never supplies a sender.
            if ( string.IsNullOrEmpty ( From ) )
            {
                throw new Exception ( "From address not specified" );
            }//if
            //Parse the from
            InternetAddress address;
            InternetAddress.TryParse ( mFrom.Trim ( ) , out address );
            //set the friendly name if any
            if ( !string.IsNullOrEmpty ( mFromName ) )
            {
                address.Name = mFromName;
            }//if
            //add the from address
            mimeMessage.From.Add ( address );
        }//ProcessFromDetails -

        /// <summary>
        /// Releases the content streams of the specified parts.
        /// </summary>
        /// <param name="parts">The parts whose content streams are released.</param>
        private static void ReleaseAttachments ( IEnumerable<MimeEntity> parts )
        {
            // Only MimePart entries carry a content stream. Multiparts fail the cast, and parts
            // with no content or no stream are skipped by the null-conditional chain.
            foreach ( var part in parts )
            {
                ( part as MimePart )?.Content?.Stream?.Dispose ( );
            }//for
        }//ReleaseAttachments -
        #endregion
    }
}
