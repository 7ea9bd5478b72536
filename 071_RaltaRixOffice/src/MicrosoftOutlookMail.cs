/*
 * Wraps a single Outlook mail item, reached through the Office COM interop assembly, and exposes
 * it as a designer-friendly component. Almost every property and method forwards directly to the
 * held _MailItem, so the wrapper only works once it has an item: either one passed to the wrapping
 * constructor or one made by CreateOfficeInstance on a new Outlook Application. Reply, ReplyAll,
 * Forward, Copy and Move return fresh wrappers around the items Outlook hands back, and those
 * wrappers are built without event hooking. Private handlers shaped like Outlook item callbacks
 * raise the class's own events. ReleaseOfficeInstance discards the held item, and New chains
 * release and create to swap in a blank message.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using System.Drawing;
using System.ComponentModel;
using Microsoft.Win32;
using RaltaRix.TypeManagement;


namespace RaltaRix.Office
{
  /// <summary>
  /// Component wrapping one Outlook mail item. MemberVisibility comes from RaltaRix.TypeManagement
  /// and grades each member as Public, Internal or Hidden, alongside the standard designer
  /// attributes.
  /// </summary>
  [ToolboxBitmap(typeof(MicrosoftOutlookMail), "MicrosoftOutlookMail.ico")]
  [Description("Provides access to Microsoft Outlook Mail Item via COM PIA.")]
  public class MicrosoftOutlookMail : MicrosoftOfficeBase
  {
    /// <summary>
    /// The wrapped item that nearly every member dereferences. It is null after the default
    /// constructor until CreateOfficeInstance runs, and null again after ReleaseOfficeInstance.
    /// While it is null, most members throw NullReferenceException rather than a descriptive error.
    /// </summary>
    Microsoft.Office.Interop.Outlook._MailItem mMailItem = null;

    Microsoft.Office.Interop.Outlook.ItemEvents_10_Event mMailItemEvents = null;
    /// <summary>
    /// Shared argument object passed to MailOpened, MailClosed, MailRead, MailSent and MailDeleted
    /// subscribers; reply, reply-all and forward events build their own arguments through
    /// GetReplyEventArgs instead.
    /// </summary>
    MicrosoftOutlookMailEventArgs mEventArgs = null;

    /// <summary>
    /// Holds the hookEvents argument of the wrapping constructor; the default constructor leaves it
    /// false.
    /// </summary>
    bool mHookEvents = false;
    bool mEventsHooked = false;
    /// <summary>
    /// True only for instances built by the default constructor, which create their own Outlook
    /// item. ReleaseOfficeInstance uses it to decide whether to force a garbage collection after
    /// dropping the item.
    /// </summary>
    readonly bool mManuallyCreated;

    const int ERROR_ITEM_MOVED_OR_DELETED = -2147221238;

    /// <summary>
    /// Initializes a new instance of <see cref="MicrosoftOutlookMail"/>.
    /// </summary>
    public MicrosoftOutlookMail() : base()
    {
      // The wrapping constructor chains here first, so this assignment always runs and is then
      // overwritten to false there. A readonly field may be assigned more than once, but only
      // inside constructors.
      mManuallyCreated = true;
    }

    /// <summary>
    /// Initializes a new instance of <see cref="MicrosoftOutlookMail"/>.
    /// </summary>
    /// <param name="mailItem">Instance of <see cref="Microsoft.Office.Interop.Outlook.MailItem"/>.</param>
    /// <param name="hookEvents">Value indicating whether to hook events.</param>
    /// <remarks>
    /// Parameter hookEvents determines whether the object would subscribe to the 
    /// Outlook's event handlers. Initialize class with the hookEvents set to false
    /// if you do not need any of events provided by this class.
    /// </remarks>
    public MicrosoftOutlookMail(Microsoft.Office.Interop.Outlook.MailItem mailItem, bool hookEvents)
      : this()
    {
      // A null item is refused up front, because every later property would otherwise fail with a
      // NullReferenceException far from the cause.
      if (mailItem == null)
        throw new ArgumentNullException("mailItem");

      this.mMailItem = mailItem;
      this.mHookEvents = hookEvents;
      // Marks the item as supplied by the caller. Releasing it still closes it but skips the
      // forced garbage collection reserved for items this class created.
      mManuallyCreated = false;
    }

    /// <summary>
    /// Gets underlaying Microsoft Outlook application instance.
    /// </summary>
    [Browsable(false)]
    [Description("Microsoft Outlook COM instance.")]
    [MemberVisibility(MemberVisibilityLevel.Hidden)]
    public _Application OutlookApplication
    {
      get
      {
        // Returns null instead of throwing while no item is held, unlike the other pass-through
        // members.
        if (mMailItem != null)
          return mMailItem.Application;
        else
          return null;
      }
    }

    /// <summary>
    /// Gets underlaying Microsoft Outlook mail item instance.
    /// </summary>
    [Browsable(false)]
    [Description("Microsoft Outlook mail item COM instance.")]
    [MemberVisibility(MemberVisibilityLevel.Hidden)]
    public _MailItem OutlookMail
    {
      get
      {
        // Exposes the raw COM item itself, which is null whenever no item is held.
        return mMailItem;
      }
    }

    /// <summary>
    /// Gets attachements.
    /// </summary>
    [Browsable(false)]
    [Description("Collection of message attachments.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public List<MicrosoftOutlookAttachment> Attachments
    {
      get
      {
        // A new list of new attachment wrappers is built on every read, so adding to or removing
        // from the returned list does not change the message; AddAttachment does that. An item
        // with no attachments yields an empty list.
        List<MicrosoftOutlookAttachment> items = new List<MicrosoftOutlookAttachment>();
        foreach (Microsoft.Office.Interop.Outlook.Attachment att in mMailItem.Attachments)
        {
          items.Add(new MicrosoftOutlookAttachment(att));
        }

        return items;
      }
    }

    /// <summary>
    /// Gets or sets a display list of blind carbon copy (BCC) names.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Display list of blind carbon copy (BCC) names.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string BCC
    {
      get
      {
        return mMailItem.BCC;
      }
      set
      {
        // Like the other setters, this only assigns the item property; persisting the change is
        // left to Save or Send.
        mMailItem.BCC = value;
      }
    }

    /// <summary>
    /// Gets or sets clear-text body of the Outlook message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Clear-text body of the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string Body
    {
      get
      {
        return mMailItem.Body;
      }
      set
      {
        mMailItem.Body = value;
      }
    }

    /// <summary>
    /// Gets or sets body text format.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Format of the body text.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public OlBodyFormat BodyFormat
    {
      get
      {
        return mMailItem.BodyFormat;
      }
      set
      {
        mMailItem.BodyFormat = value;
      }
    }

    /// <summary>
    /// Gets or sets message categories.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Categories assigned to the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string Categories
    {
      get
      {
        return mMailItem.Categories;
      }
      set
      {
        mMailItem.Categories = value;
      }
    }

    /// <summary>
    /// Gets or sets a display a list of carbon copy (CC) names.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Display list of carbon copy (CC) names.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string CC
    {
      get
      {
        return mMailItem.CC;
      }
      set
      {
        mMailItem.CC = value;
      }
    }

    /// <summary>
    /// Gets date and time the Outlook message was created.
    /// </summary>
    [Browsable(false)]
    [Description("Returns creation date and time for the message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime CreationTime
    {
      get
      {
        return mMailItem.CreationTime;
      }
    }

    /// <summary>
    /// Gets or sets delivery deplay time for the message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Returns date and time the mail message is to be delivered.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime DeferredDeliveryTime
    {
      get
      {
        return mMailItem.DeferredDeliveryTime;
      }
      set
      {
        mMailItem.DeferredDeliveryTime = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether copy of the mail message is not saved upon being sent.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Indicates whether copy of the mail message is not saved upon being sent.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool DeleteAfterSubmit
    {
      get
      {
        return mMailItem.DeleteAfterSubmit;
      }
      set
      {
        mMailItem.DeleteAfterSubmit = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the originator of the meeting or 
    /// mail message will receive a delivery report.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Determines whether the originator of the meeting or mail message will receive a delivery report.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool DeliveryReportRequested
    {
      get
      {
        // The public name DeliveryReportRequested maps onto the item's
        // OriginatorDeliveryReportRequested property, in both getter and setter.
        return mMailItem.OriginatorDeliveryReportRequested;
      }
      set
      {
        mMailItem.OriginatorDeliveryReportRequested = value;
      }
    }

    /// <summary>
    /// Gets download state of the headers associated with the Outlook message.
    /// </summary>
    [Browsable(false)]
    [Description("Download state of the message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public OlDownloadState DownloadState
    {
      get
      {
        return mMailItem.DownloadState;
      }
    }

    /// <summary>
    /// Gets or sets expiration date for the message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Indicates the date and time at which the message becomes invalid and can be deleted.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime ExpiryTime
    {
      get
      {
        return mMailItem.ExpiryTime;
      }
      set
      {
        mMailItem.ExpiryTime = value;
      }
    }

    /// <summary>
    /// Gets and sets the requested action for a mail message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Requested action for a mail message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string FlagRequest
    {
      get
      {
        return mMailItem.FlagRequest;
      }
      set
      {
        mMailItem.FlagRequest = value;
      }
    }

    /// <summary>
    /// Gets or sets HTML body.
    /// </summary>
    /// <value>The HTML body.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("HTML body of the message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string HTMLBody
    {
      get
      {
        // A null or empty value from the item is normalized to string.Empty, so this getter never
        // returns null, unlike Body.
        string body = mMailItem.HTMLBody;
        if (string.IsNullOrEmpty(body)) return string.Empty;
        else return body;
      }
      set
      {
        mMailItem.HTMLBody = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating the relative importance level for the Outlook message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Indicates the relative importance level for the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public OlImportance Importance
    {
      get
      {
        return mMailItem.Importance;
      }
      set
      {
        mMailItem.Importance = value;
      }
    }

    /// <summary>
    /// Gets date and time that the Outlook message was last modified.
    /// </summary>
    [Browsable(false)]
    [Description("Date and time that the Outlook message was last modified.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime LastModificationTime
    {
      get
      {
        return mMailItem.LastModificationTime;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether receipt has been requested by the sender.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Indicates whether receipt has been requested by the sender.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool ReadReceiptRequested
    {
      get
      {
        return mMailItem.ReadReceiptRequested;
      }
      set
      {
        mMailItem.ReadReceiptRequested = value;
      }
    }

    /// <summary>
    /// Gets date and time at which the message was received.
    /// </summary>
    [Browsable(false)]
    [Description("Date and time at which the message was received.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime ReceivedTime
    {
      get
      {
        return mMailItem.ReceivedTime;
      }
    }

    /// <summary>
    /// Gets collection of all the recipients for the Outlook message.
    /// </summary>
    [Browsable(false)]
    [Description("Collection of all the recipients for the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public Recipients Recipients
    {
      get
      {
        // Returns the item's own Recipients collection rather than a copied list, unlike
        // Attachments, so changes made through it act on the message directly.
        return mMailItem.Recipients;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether reminder overrides the default reminder behavior for the message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Indicates whether reminder overrides the default reminder behavior for the message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool ReminderOverrideDefault
    {
      get
      {
        return mMailItem.ReminderOverrideDefault;
      }
      set
      {
        mMailItem.ReminderOverrideDefault = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether reminder has been set for this message.
    /// </summary>
    [Browsable(false)]
    [Description("Indicates whether reminder has been set for this message.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool ReminderSet
    {
      get
      {
        return mMailItem.ReminderSet;
      }
      set
      {
        mMailItem.ReminderSet = value;
      }
    }

    /// <summary>
    /// Gets or sets date and time at which the reminder should occur.
    /// </summary>
    [Browsable(false)]
    [Description("Date and time at which the reminder should occur.")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime ReminderTime
    {
      get
      {
        return mMailItem.ReminderTime;
      }
      set
      {
        mMailItem.ReminderTime = value;
      }
    }

    /// <summary>
    /// Gets semicolon-delimited list of reply recipients for the mail message.
    /// </summary>
    [Browsable(false)]
    [Description("Semicolon-delimited list of reply recipients for the mail message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string ReplyRecipientNames
    {
      get
      {
        return mMailItem.ReplyRecipientNames;
      }
    }

    /// <summary>
    /// Gets the collection of all the reply recipients for the Outlook message.
    /// </summary>
    [Browsable(false)]
    [Description("Collection of all the reply recipients for the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public Recipients ReplyRecipients
    {
      get
      {
        return mMailItem.ReplyRecipients;
      }
    }

    /// <summary>
    /// Gets a value indicating whether Outlook message has not been modified since the last save.
    /// </summary>
    [Browsable(false)]
    [Description("Indicates whether Outlook message has not been modified since the last save.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Saved
    {
      get
      {
        return mMailItem.Saved;
      }
    }

    /// <summary>
    /// Gets the SMTP address of the sender of the Outlook message. Not supported on Office XP.
    /// </summary>
    [Browsable(false)]
    [Description("E-mail address of the sender of the Outlook message. Not supported on Office XP.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string SenderEmailAddress
    {
      get
      {
        return mMailItem.SenderEmailAddress;
      }
    }

    /// <summary>
    /// Gets the display name of the sender for the Outlook message.
    /// </summary>
    [Browsable(false)]
    [Description("Display name of the sender for the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string SenderName
    {
      get
      {
        return mMailItem.SenderName;
      }
    }

    /// <summary>
    /// Gets or sets the sensitivity for the Outlook message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Sensitivity for the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public OlSensitivity Sensitivity
    {
      get
      {
        return mMailItem.Sensitivity;
      }
      set
      {
        mMailItem.Sensitivity = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether message has been sent.
    /// </summary>
    [Browsable(false)]
    [Description("Indicates whether message has been sent.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Sent
    {
      get
      {
        return mMailItem.Sent;
      }
    }

    /// <summary>
    /// Gets date and time on which the Outlook message was sent.
    /// </summary>
    [Browsable(false)]
    [Description("Date and time on which the Outlook message was sent.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime SentOn
    {
      get
      {
        return mMailItem.SentOn;
      }
    }

    /// <summary>
    /// Gets or sets display name for the intended sender of the mail message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Display name for the intended sender of the mail message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string SentOnBehalfOfName
    {
      get
      {
        return mMailItem.SentOnBehalfOfName;
      }
      set
      {
        mMailItem.SentOnBehalfOfName = value;
      }
    }

    /// <summary>
    /// Gets or sets the subject for the Outlook message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Subject for the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string Subject
    {
      get
      {
        return mMailItem.Subject;
      }
      set
      {
        mMailItem.Subject = value;
      }
    }

    /// <summary>
    /// Gets or sets semicolon-delimited list of display names for the To recipients for the Outlook message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Semicolon-delimited list of display names for the To recipients for the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string To
    {
      get
      {
        return mMailItem.To;
      }
      set
      {
        mMailItem.To = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether Outlook message has not been opened (read).
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Indicates whether Outlook message has not been opened (read).")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool UnRead
    {
      get
      {
        // A null Body is treated as unread without consulting the item's UnRead flag. Any other
        // body, including an empty string, falls through to the item's own value.
        if (mMailItem.Body == null) return true;
        else return mMailItem.UnRead;
      }
      set
      {
        mMailItem.UnRead = value;
      }
    }

    /// <summary>
    /// Gets or sets the voting response for the mail message.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Description("Voting response for the mail message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string VotingResponse
    {
      get
      {
        return mMailItem.VotingResponse;
      }
      set
      {
        mMailItem.VotingResponse = value;
      }
    }

    /// <summary>
    /// Occurs whenever an e-mail is opened.
    /// </summary>
    [Description("Occurs whenever an e-mail is opened.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailHandler MailOpened;

    /// <summary>
    /// Occurs whenever an e-mail is closed.
    /// </summary>
    [Description("Occurs whenever an e-mail is closed.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailHandler MailClosed;
    
    /// <summary>
    /// Occurs whenever an e-mail is read.
    /// </summary>
    [Description("Occurs whenever an e-mail is read.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailHandler MailRead;
    
    /// <summary>
    /// Occurs whenever an e-mail is sent.
    /// </summary>
    [Description("Occurs whenever an e-mail is sent.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailHandler MailSent;

    /// <summary>
    /// Occurs whenever an e-mail is replied to.
    /// </summary>
    [Description("Occurs whenever an e-mail is replied to.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailReplyHandler MailReplied;
    
    /// <summary>
    /// Occurs whenever an e-mail is replied to all.
    /// </summary>
    [Description("Occurs whenever an e-mail is replied to all.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailReplyHandler MailRepliedAll;
    
    /// <summary>
    /// Occurs whenever an e-mail is forwarded.
    /// </summary>
    [Description("Occurs whenever an e-mail is forwarded.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailReplyHandler MailForwarded;

    /// <summary>
    /// Occurs whenever an e-mail is deleted.
    /// </summary>
    [Description("Occurs whenever an e-mail is deleted.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public event MicrosoftOutlookMailHandler MailDeleted;

    #region Events supporting code

    /// <summary>
    /// Builds arguments for reply, reply-all and forward events. A MailItem response is wrapped in
    /// a new instance with hookEvents false, so the response's own events are not subscribed. Any
    /// other object, including null, falls back to this wrapper as the response.
    /// </summary>
    private MicrosoftOutlookMailReplyEventArgs GetReplyEventArgs(object mail)
    {
      MicrosoftOutlookMailReplyEventArgs args;
      if (mail is Microsoft.Office.Interop.Outlook.MailItem)
        args = new MicrosoftOutlookMailReplyEventArgs(this,
          new MicrosoftOutlookMail(mail as Microsoft.Office.Interop.Outlook.MailItem, false));
      else
        args = new MicrosoftOutlookMailReplyEventArgs(this, (MicrosoftOutlookMail)this);

      return args;
    }

    private void OutlookMailItem_MailOpened(ref bool Cancel)
    {
      // Cancel is reset to false on every callback, so opening always proceeds and nothing raised
      // here can veto it.
      Cancel = false;
      if (MailOpened != null)
        MailOpened(this, mEventArgs);
    }

    private void OutlookMailItem_MailClosed(ref bool Cancel)
    {
      // As with opening, closing is never cancelled here; MailClosed receives the shared
      // mEventArgs.
      Cancel = false;
      if (MailClosed != null)
        MailClosed(this, mEventArgs);
    }

    private void OutlookMailItem_MailRead()
    {
      // Read callbacks carry no Cancel flag, so this handler only raises MailRead when it has
      // subscribers.
      if (MailRead != null)
        MailRead(this, mEventArgs);
    }

    private void OutlookMailItem_MailSend(ref bool Cancel)
    {
      // Cancel is forced to false, so the send always goes ahead regardless of what MailSent
      // subscribers do.
      Cancel = false;
      if (MailSent != null)
        MailSent(this, mEventArgs);
    }

    private void OutlookMailItem_MailReply(object Response, ref bool Cancel)
    {
      // Reply arguments are built only when MailReplied has subscribers, which avoids creating the
      // extra wrapper GetReplyEventArgs makes for the response item.
      Cancel = false;
      if (MailReplied != null)
      {
        MicrosoftOutlookMailReplyEventArgs args = GetReplyEventArgs(Response);
        MailReplied(this, args);
      }
    }

    private void OutlookMailItem_MailReplyAll(object Response, ref bool Cancel)
    {
      // Same pattern as reply: Cancel is cleared, and the response is wrapped only if
      // MailRepliedAll has subscribers.
      Cancel = false;
      if (MailRepliedAll != null)
      {
        MicrosoftOutlookMailReplyEventArgs args = GetReplyEventArgs(Response);
        MailRepliedAll(this, args);
      }
    }

    private void OutlookMailItem_MailForward(object Forward, ref bool Cancel)
    {
      // The Forward parameter goes through GetReplyEventArgs just like a reply response, so
      // MailForwarded subscribers receive MicrosoftOutlookMailReplyEventArgs.
      Cancel = false;
      if (MailForwarded != null)
      {
        MicrosoftOutlookMailReplyEventArgs args = GetReplyEventArgs(Forward);
        MailForwarded(this, args);
      }
    }

    private void OutlookMailItem_BeforeDelete(object Item, ref bool Cancel)
    {
      // Deletion is never cancelled. Subscribers see MailDeleted while the item is still held, and
      // the item is released only afterwards.
      Cancel = false;
      if (MailDeleted != null)
        MailDeleted(this, mEventArgs);

      // Releasing here closes the item with olDiscard and clears mMailItem. After a delete, this
      // wrapper cannot be used again until New or CreateOfficeInstance supplies a fresh item.
      ReleaseOfficeInstance();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adds an attachment to the message.
    /// </summary>
    /// <param name="fileName">Specifies the source file for the attachment.</param>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Description("Adds an attachment to the message.")]
    public MicrosoftOutlookAttachment AddAttachment(string fileName)
    {
      // An empty file name is rejected with ArgumentNullException as well, not only null.
      if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException("fileName");

      object _fileName = fileName;
      // Type.Missing fills the optional Type, Position and DisplayName parameters of
      // Attachments.Add so Outlook applies its defaults. The interop signature takes object
      // parameters, which is why the file name is boxed into an object too.
      object _missingValue = Type.Missing;
      Attachment att = mMailItem.Attachments.Add(_fileName, _missingValue, _missingValue, _missingValue);
      // The returned wrapper stands apart from the list the Attachments property builds; reading
      // Attachments later creates another wrapper for the same attachment.
      return new MicrosoftOutlookAttachment(att);
    }

    /// <summary>
    /// Closes and optionally saves changes to the Outlook message.
    /// </summary>
    /// <param name="saveMode">Specifies whether and when to save changes to the displayed item.</param>
    [Description("Closes and optionally saves changes to the Outlook message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void Close(OlInspectorClose saveMode)
    {
      // saveMode chooses among the OlInspectorClose options. Unlike ReleaseOfficeInstance, this
      // keeps mMailItem set after closing.
      mMailItem.Close(saveMode);
    }

    /// <summary>
    /// Creates another instance of this message.
    /// </summary>
    /// <returns>A copy of the message.</returns>
    [Description("Creates another instance of this message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public MicrosoftOutlookMail Copy()
    {
      // Copy returns a plain object, so the result is type-tested; anything other than a MailItem
      // gives null rather than an exception. The copy gets its own wrapper without event hooking.
      object item = mMailItem.Copy();
      if (item is Microsoft.Office.Interop.Outlook.MailItem)
        return new MicrosoftOutlookMail(item as Microsoft.Office.Interop.Outlook.MailItem, false);
      else
        return null;
    }

    /// <summary>
    /// Deletes instance of this message. No access to this message should be made after calling this method.
    /// </summary>
    [Description("Deletes instance of this message. No access to this message should be made after calling this method.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void Delete()
    {
      // Unlike the BeforeDelete handler, this call leaves mMailItem set, so the wrapper keeps its
      // reference to the deleted item.
      mMailItem.Delete();
    }

    /// <summary>
    /// Displays a new Inspector for the message.
    /// </summary>
    /// <param name="modal">Indicates whether the returned Inspector is modal or non-modal.</param>
    [Description("Displays a new Inspector for the message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void Display(bool modal)
    {
      // modal is passed straight through to the item's Display call.
      mMailItem.Display(modal);
    }

    /// <summary>
    /// Executes the Forward action for this message.
    /// </summary>
    /// <returns>A message to forward.</returns>
    [Description("Executes the Forward action for this message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public MicrosoftOutlookMail Forward()
    {
      // The forward item is wrapped without hooking events. A null result would be rejected by the
      // wrapping constructor with ArgumentNullException.
      MailItem item = mMailItem.Forward();
      return new MicrosoftOutlookMail(item, false);
    }

    /// <summary>
    /// Moves this message to a new folder (use \\ character to separate sub-folders).
    /// </summary>
    /// <param name="folder">Reference to the Folder object to move the item to.</param>
    [Description("Moves this message to a new folder (use \\ character to separate sub-folders).")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public MicrosoftOutlookMail Move(string folder)
    {
      // The folder path is resolved against the item's own Session by OfficeHelper.GetMAPIFolder
      // before the move is requested.
      MAPIFolder f = OfficeHelper.GetMAPIFolder(mMailItem.Session, folder);
      object movedItem = mMailItem.Move(f);
      // Move hands back the moved item as an object, and only a MailItem result is wrapped;
      // otherwise null is returned. In both cases this instance keeps its previous reference.
      if (movedItem is Microsoft.Office.Interop.Outlook.MailItem)
        return new MicrosoftOutlookMail(movedItem as Microsoft.Office.Interop.Outlook.MailItem, false);
      else
        return null;
    }

    /// <summary>
    /// Creates a new message and assigns it to this instance.
    /// </summary>
    [Description("Creates a new message and assigns it to this instance.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void New()
    {
      // Release must come first: CreateOfficeInstance does nothing while an item is held, so
      // without it New would keep the current message. The release closes that item with
      // olDiscard, so unsaved changes to it are lost.
      this.ReleaseOfficeInstance();
      this.CreateOfficeInstance();
    }

    /// <summary>
    /// Prints the Outlook message using all default settings.
    /// </summary>
    [Description("Prints the Outlook message using all default settings.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void PrintOut()
    {
      mMailItem.PrintOut();
    }

    /// <summary>
    /// Creates a reply, pre-addressed to the original sender, from this message.
    /// </summary>
    [Description("Creates a reply, pre-addressed to the original sender, from this message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public MicrosoftOutlookMail Reply()
    {
      // The reply item is wrapped without event hooking. Nothing here sends or saves it, and
      // ReplyAll follows the same pattern.
      MailItem item = mMailItem.Reply();
      return new MicrosoftOutlookMail(item, false);
    }

    /// <summary>
    /// Creates a reply to all original recipients from this message.
    /// </summary>
    [Description("Creates a reply to all original recipients from this message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public MicrosoftOutlookMail ReplyAll()
    {
      MailItem item = mMailItem.ReplyAll();
      return new MicrosoftOutlookMail(item, false);
    }

    /// <summary>
    /// Saves this message to the current or pre-defined folder.
    /// </summary>
    [Description("Saves this message to the current or pre-defined folder.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void Save()
    {
      mMailItem.Save();
    }

    /// <summary>
    /// Sends this e-mail message.
    /// </summary>
    [Description("Sends this e-mail message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void Send()
    {
      mMailItem.Send();
    }

    /// <summary>
    /// Displays the Show Categories dialog box, allowing to select categories that correspond to the subject of this message.
    /// </summary>
    [Description("Displays the Show Categories dialog box, allowing to select categories that correspond to the subject of this message.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void ShowCategoriesDialog()
    {
      mMailItem.ShowCategoriesDialog();
    }

    #endregion

    #region MicrosoftOfficeBase

    /// <summary>
    /// Gets a value indicating whether there is Microsoft Outlook instance.
    /// </summary>
    [Browsable(false)]
    public override bool IsRunning
    {
      get
      {
        // Adds nothing beyond hiding the property from the designer with Browsable(false); the
        // value comes from the base class.
        return base.IsRunning;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether is the application visible or not.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override bool Visible
    {
      get
      {
        // Always true whether or not an item is held; the setter discards assignments.
        return true;
      }
      set
      {
        //there is no such option in Outlook
      }
    }

    /// <summary>
    /// Gets Microsoft Outlook version.
    /// </summary>
    [Browsable(false)]
    [Description("Microsoft Outlook version.")]
    public override string Version
    {
      get
      {
        // The version is read through the held item's Application. An empty string is returned
        // while no item is held, rather than creating an Outlook instance just to ask.
        if (mMailItem != null)
          return mMailItem.Application.Version;
        else
          return string.Empty;
      }
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override bool CanCreateOfficeInstance()
    {
      // Always true; no condition is checked before creation is allowed.
      return true;
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override void CreateOfficeInstance()
    {
      // Creation is skipped while an item is already held, so calling this twice keeps the first
      // message. This is why New releases first.
      if (mMailItem == null)
      {
        this.EnsureOffice();

        // A new Outlook Application COM object is created for each created item. Only the item is
        // kept afterwards; the Application reference is not stored in a field.
        _Application outlook = new ApplicationClass();
        // The as cast turns a non-mail result into null. That null is reported here as
        // OfficeException instead of surfacing later as a NullReferenceException in some property.
        mMailItem = outlook.CreateItem(OlItemType.olMailItem) as _MailItem;
        if (mMailItem == null)
          throw new OfficeException("Failed to create an Outlook mail item.");
      }
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override void ReleaseOfficeInstance()
    {
      if (mMailItem == null)
        return;

      // olDiscard closes without saving, so any unsaved edits to the item are dropped before the
      // reference is cleared.
      mMailItem.Close(OlInspectorClose.olDiscard);
      mMailItem = null;
      if (mManuallyCreated)
      {
        // Runs only for items this class created. Forcing a collection and waiting for finalizers
        // makes the runtime finalize the now-unreferenced COM wrappers right away rather than at
        // some later collection. Items supplied by a caller skip this step.
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override void OnInitializationComplete(object sender)
    {
      // mCheckOutlook is set before calling the base, so it is already true while the base
      // OnInitializationComplete runs.
      mCheckOutlook = true;
      base.OnInitializationComplete(sender);
    }

    #endregion
  }

  /// <summary>
  /// Provides infromation for mail events.
  /// </summary>
  public class MicrosoftOutlookMailEventArgs : EventArgs
  {
    /// <summary>
    /// The wrapper that raised the event. It is set once in the constructor and only read through
    /// Mail afterwards.
    /// </summary>
    private MicrosoftOutlookMail mMail;

    /// <summary>
    /// Initializes new instance of <see cref="MicrosoftOutlookMailEventArgs"/>.
    /// </summary>
    /// <param name="mail">The Outlook mail message which generated event.</param>
    public MicrosoftOutlookMailEventArgs(MicrosoftOutlookMail mail)
      : base()
    {
      // A null mail is rejected, so Mail never returns null for a constructed instance.
      if (mail == null)
        throw new ArgumentNullException("mail");

      this.mMail = mail;
    }

    /// <summary>
    /// Gets Outlook mail message which generated the event.
    /// </summary>
    [Description("Microsoft Outlook Mail Item.")]
    public MicrosoftOutlookMail Mail
    {
      get
      {
        return mMail;
      }
    }
  }
}
