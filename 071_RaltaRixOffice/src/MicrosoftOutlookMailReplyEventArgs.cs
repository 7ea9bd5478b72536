/*
 * Passes a reply mail to the base event data and also carries the original mail being answered,
 * for handlers of a Reply event.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;

namespace RaltaRix.Office
{
	/// <summary>
	/// Event-data supplied to the "Reply" event of the <see cref="MicrosoftOutlookMail"/>
	/// courier.
	/// </summary>
	public class MicrosoftOutlookMailReplyEventArgs: MicrosoftOutlookMailEventArgs
	{
        private MicrosoftOutlookMail mOriginalMail;
		
		public MicrosoftOutlookMailReplyEventArgs(MicrosoftOutlookMail originalMail, MicrosoftOutlookMail mail):
            base(mail)
		{
			if ( mail == null )
			{
				throw new ArgumentNullException( "originalMail" );
			}
            // The original mail is kept exactly as passed, and OriginalMail returns this same
            // reference.
            mOriginalMail = originalMail;
		}

        /// <summary>
        /// Original <see cref="MicrosoftOutlookMail"/> courier.
        /// </summary>
		[ReadOnly(true)]
		[Description("Microsoft Outlook Mail Item.")]
		public MicrosoftOutlookMail OriginalMail
		{
			// ReadOnly marks the property as not editable in property grids.
			get { return mOriginalMail; }
		}
	}
}
