/*
 * Declares the handler signatures for Outlook mail and mail-reply events.
 */
namespace RaltaRix.Office;

public delegate void MicrosoftOutlookMailHandler(object sender, MicrosoftOutlookMailEventArgs e);
public delegate void MicrosoftOutlookMailReplyHandler(object sender, MicrosoftOutlookMailReplyEventArgs e);
