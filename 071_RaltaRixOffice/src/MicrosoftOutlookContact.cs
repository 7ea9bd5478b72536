/*
 * Wraps one Outlook contact item, held in mContactItem, as a component that a designer and a
 * recorder can expose. Nearly every property and method forwards straight to that COM item with no
 * caching or conversion, so each read or write is a live cross-process call. The item arrives in
 * one of two ways: it is handed in through the constructor, or CreateOfficeInstance starts an
 * Outlook application and asks it for a new contact item. New swaps the item by releasing first
 * and then creating. ReleaseOfficeInstance closes the item and discards edits, drops the
 * reference, and forces collection passes only for instances built through the parameterless
 * constructor. Until an item exists, every member that dereferences mContactItem without a guard
 * throws NullReferenceException.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.TypeManagement;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace RaltaRix.Office
{
  /// <summary>
	/// Provides access to Microsoft Outlook Contact Item via COM PIA.
	/// </summary>
	[Description( "Provides access to Microsoft Outlook Contact Item via COM PIA." )]
	[ToolboxBitmap( typeof( MicrosoftOutlookContact ), "MicrosoftOutlookContact.ico" )]
	public class MicrosoftOutlookContact : MicrosoftOfficeBase
	{
    /// <summary>
    /// Constructs a new MicrosoftOutlookContact instance.
    /// </summary>
    public MicrosoftOutlookContact()
    {
      // Leaves mContactItem null, so the contact is only built later by CreateOfficeInstance or
      // New; any pass-through property read before that throws NullReferenceException. The true
      // flag makes ReleaseOfficeInstance run its forced collection passes for this instance.
      mManuallyCreated = true;
    }

    /// <summary>
    /// Constructs a new MicrosoftOutlookContact instance from the specified contact item instance.
    /// </summary>
    /// <param name="contactItem">Existing Outlook Contact Item instance.</param>
    public MicrosoftOutlookContact( Outlook.ContactItem contactItem )
    {
      // Rejects null at construction, so the failure surfaces here rather than as a
      // NullReferenceException on the first property access.
      if( contactItem == null )
        throw new ArgumentNullException( "contactItem" );

      // The caller's reference is stored as is, not copied, so edits made through this wrapper and
      // through the caller's own reference act on the same Outlook item.
      mContactItem = contactItem;
      // Marks the item as supplied from outside. ReleaseOfficeInstance still closes it with
      // discard and drops the reference, but it skips the forced collection passes. The flag is
      // never changed afterwards, so an item later built by New on this wrapper is also released
      // without them.
      mManuallyCreated = false;
    }

    #region Public Properties

    /// <summary>
    /// Microsoft Outlook COM instance.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Designer )]
    [Description( "Microsoft Outlook COM instance." )]
    [Browsable( false )]
    public Outlook._Application OutlookApplication
    {
      // Unlike the contact pass-throughs, this getter guards against a missing item and returns
      // null instead of throwing. The application is reached only through the item, because
      // CreateOfficeInstance keeps no field of its own for the application object it constructs.
      get
      { return mContactItem != null ? mContactItem.Application : null; }
    }

    /// <summary>
    /// Microsoft Outlook contact item COM instance.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Designer )]
    [Description( "Microsoft Outlook contact item COM instance." )]
    [Browsable( false )]
    public Outlook._ContactItem OutlookContact
    {
      // Returns the wrapped reference itself, which is null before creation, so callers can reach
      // item members this class does not forward. Work done through it acts on the same item this
      // wrapper holds.
      get
      { return mContactItem; }
    }

    /// <summary>
    /// Account for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Account for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Account
    {
      // Like every pass-through that follows, this getter reads mContactItem with no null check,
      // so it throws NullReferenceException when no item has been created or wrapped. Any COM
      // failure raised by Outlook propagates to the caller unchanged.
      get
      { return mContactItem.Account; }
      // Setters write straight into the item, and nothing is persisted until Save runs.
      // ReleaseOfficeInstance, and so New, close the item with olDiscard, so assignments made here
      // without a following Save are dropped.
      set
      { mContactItem.Account = value; }
    }

    /// <summary>
    /// Anniversary date for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Anniversary date for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public DateTime Anniversary
    {
      // DateTime values cross the COM boundary untouched; this code applies no time zone
      // conversion and no test for an unset date, so whatever the item stores is returned as is.
      get
      { return mContactItem.Anniversary; }
      set
      { mContactItem.Anniversary = value; }
    }

    /// <summary>
    /// Name of the person who is the assistant for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Name of the person who is the assistant for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string AssistantName
    {
      // Each writable pass-through carries DesignerSerializationVisibility.Hidden, so a designer
      // does not write the live contact value into generated initialization code, and
      // Browsable(false) keeps it out of the property grid.
      get
      { return mContactItem.AssistantName; }
      set
      { mContactItem.AssistantName = value; }
    }

    /// <summary>
    /// Telephone number of the person who is the assistant for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Telephone number of the person who is the assistant for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string AssistantTelephoneNumber
    {
      // Phone numbers travel as plain strings in both directions; this class does no parsing,
      // formatting or validation, so a value comes back in whatever form the item holds.
      get
      { return mContactItem.AssistantTelephoneNumber; }
      set
      { mContactItem.AssistantTelephoneNumber = value; }
    }

    /// <summary>
    /// Birthday for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Birthday for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public DateTime Birthday
    {
      // Same unconverted DateTime pass-through as Anniversary; reading it before an item exists
      // throws rather than returning a default date.
      get
      { return mContactItem.Birthday; }
      set
      { mContactItem.Birthday = value; }
    }

    /// <summary>
    /// Clear-text body of the Outlook contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Clear-text body of the Outlook contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Body
    {
      // The UnRead getter reads this same Body value and reports true whenever it comes back null,
      // so the two properties are linked through this field.
      get
      { return mContactItem.Body; }
      set
      { mContactItem.Body = value; }
    }

    /// <summary>
    /// Second business telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Second business telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Business2TelephoneNumber
    {
      // Second business number is a separate item property from BusinessTelephoneNumber; setting
      // one never touches the other here.
      get
      { return mContactItem.Business2TelephoneNumber; }
      set
      { mContactItem.Business2TelephoneNumber = value; }
    }

    /// <summary>
    /// Whole, unparsed business address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Whole, unparsed business address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessAddress
    {
      // The whole address string and the part properties after it are separate item properties
      // forwarded one by one. This class does nothing to keep them in step, and any splitting or
      // joining happens inside Outlook.
      get
      { return mContactItem.BusinessAddress; }
      set
      { mContactItem.BusinessAddress = value; }
    }

    /// <summary>
    /// City name portion of the business address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "City name portion of the business address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessAddressCity
    {
      // Each address part is read and written independently, so updating a city here sends one COM
      // call and leaves street, state and postal code as they were.
      get
      { return mContactItem.BusinessAddressCity; }
      set
      { mContactItem.BusinessAddressCity = value; }
    }

    /// <summary>
    /// Country/region code portion of the business address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Country/region code portion of the business address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessAddressCountry
    {
      // The country value is passed through as text, with no lookup against any list of codes in
      // this class.
      get
      { return mContactItem.BusinessAddressCountry; }
      set
      { mContactItem.BusinessAddressCountry = value; }
    }

    /// <summary>
    /// Postal code (zip code) portion of the business address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Postal code (zip code) portion of the business address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessAddressPostalCode
    {
      // Postal codes stay strings, so leading zeros and letters survive the round trip without
      // numeric conversion.
      get
      { return mContactItem.BusinessAddressPostalCode; }
      set
      { mContactItem.BusinessAddressPostalCode = value; }
    }

    /// <summary>
    /// Post office box number portion of the business address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Post office box number portion of the business address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessAddressPostOfficeBox
    {
      // PO box text is forwarded unchanged; an empty string and null are both handed to Outlook as
      // given.
      get
      { return mContactItem.BusinessAddressPostOfficeBox; }
      set
      { mContactItem.BusinessAddressPostOfficeBox = value; }
    }

    /// <summary>
    /// State code portion of the business address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "State code portion of the business address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessAddressState
    {
      // State is forwarded as free text; nothing here restricts it to a fixed set of codes.
      get
      { return mContactItem.BusinessAddressState; }
      set
      { mContactItem.BusinessAddressState = value; }
    }

    /// <summary>
    /// Street address portion of the business address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Street address portion of the business address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessAddressStreet
    {
      // Street is one of the parts of BusinessAddress; writing it alone relies on Outlook for any
      // effect on the whole-address string.
      get
      { return mContactItem.BusinessAddressStreet; }
      set
      { mContactItem.BusinessAddressStreet = value; }
    }

    /// <summary>
    /// Business fax number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Business fax number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessFaxNumber
    {
      // Fax numbers follow the same unvalidated string pass-through as the telephone properties.
      get
      { return mContactItem.BusinessFaxNumber; }
      set
      { mContactItem.BusinessFaxNumber = value; }
    }

    /// <summary>
    /// URL of the business Web page for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "URL of the business Web page for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessHomePage
    {
      // The URL is stored as a plain string; nothing here checks that it is a well-formed address.
      get
      { return mContactItem.BusinessHomePage; }
      set
      { mContactItem.BusinessHomePage = value; }
    }

    /// <summary>
    /// First business telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "First business telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string BusinessTelephoneNumber
    {
      // First business number, kept apart from Business2TelephoneNumber and
      // CompanyMainTelephoneNumber, each forwarded on its own.
      get
      { return mContactItem.BusinessTelephoneNumber; }
      set
      { mContactItem.BusinessTelephoneNumber = value; }
    }

    /// <summary>
    /// Callback telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Callback telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string CallbackTelephoneNumber
    {
      // Callback number pass-through; like all setters, the change stays unsaved until Save.
      get
      { return mContactItem.CallbackTelephoneNumber; }
      set
      { mContactItem.CallbackTelephoneNumber = value; }
    }

    /// <summary>
    /// Car telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Car telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string CarTelephoneNumber
    {
      // Car phone pass-through with no null guard on mContactItem.
      get
      { return mContactItem.CarTelephoneNumber; }
      set
      { mContactItem.CarTelephoneNumber = value; }
    }

    /// <summary>
    /// Categories assigned to the Outlook contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Categories assigned to the Outlook contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Categories
    {
      // The categories value is one string passed straight through; ShowCategoriesDialog offers
      // the interactive way to change the same field.
      get
      { return mContactItem.Categories; }
      set
      { mContactItem.Categories = value; }
    }

    /// <summary>
    /// Names of the children of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Names of the children of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Children
    {
      // Children are held as a single string, not a collection; any separator inside it is
      // whatever the caller or Outlook put there.
      get
      { return mContactItem.Children; }
      set
      { mContactItem.Children = value; }
    }

    /// <summary>
    /// Concatenated company name and full name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Concatenated company name and full name for the contact." )]
    [Browsable( false )]
    public string CompanyAndFullName
    {
      // Composite name properties like this one expose only a getter, since the item derives the
      // value from its company and name fields; change those fields to alter it. Being read-only,
      // these carry no serialization attribute.
      get
      { return mContactItem.CompanyAndFullName; }
    }

    /// <summary>
    /// Company name for the contact followed by the concatenated last name, first name, and middle name with no space between the last and first names.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Company name for the contact followed by the concatenated last name, first name, and middle name with no space between the last and first names." )]
    [Browsable( false )]
    public string CompanyLastFirstNoSpace
    {
      // Read-only like the other composite names; the value follows CompanyName, LastName,
      // FirstName and MiddleName as the item derives it.
      get
      { return mContactItem.CompanyLastFirstNoSpace; }
    }

    /// <summary>
    /// Company main telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Company main telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string CompanyMainTelephoneNumber
    {
      // Company main number is a separate field from the business numbers above and is forwarded
      // on its own.
      get
      { return mContactItem.CompanyMainTelephoneNumber; }
      set
      { mContactItem.CompanyMainTelephoneNumber = value; }
    }

    /// <summary>
    /// Company name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Company name for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string CompanyName
    {
      // CompanyName feeds the composite read-only names such as CompanyAndFullName, which pick up
      // a change here on their next read.
      get
      { return mContactItem.CompanyName; }
      set
      { mContactItem.CompanyName = value; }
    }

    /// <summary>
    /// Computer network for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Computer network for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string ComputerNetworkName
    {
      // Network name pass-through with no transformation.
      get
      { return mContactItem.ComputerNetworkName; }
      set
      { mContactItem.ComputerNetworkName = value; }
    }

    /// <summary>
    /// Returns creation date and time for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Returns creation date and time for the contact." )]
    [Browsable( false )]
    public DateTime CreationTime
    {
      // Creation time is maintained by Outlook, so only a getter is exposed.
      get
      { return mContactItem.CreationTime; }
    }

    /// <summary>
    /// Customer Id for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Customer Id for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string CustomerId
    {
      // Exposed as CustomerId although it forwards to the interop property CustomerID; reflection
      // or late binding against this class must use the casing declared here.
      get
      { return mContactItem.CustomerID; }
      set
      { mContactItem.CustomerID = value; }
    }

    /// <summary>
    /// Department name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Department name for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Department
    {
      // Department pass-through; a null item throws on both get and set.
      get
      { return mContactItem.Department; }
      set
      { mContactItem.Department = value; }
    }

    /// <summary>
    /// Download state of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Download state of the contact." )]
    [Browsable( false )]
    public Outlook.OlDownloadState DownloadState
    {
      // Returned as the interop OlDownloadState enumeration without translation, so callers
      // compare it against Outlook's own enumeration values.
      get
      { return mContactItem.DownloadState; }
    }

    /// <summary>
    /// E-mail address of the first e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "E-mail address of the first e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email1Address
    {
      // Each of the three e-mail slots has an address, a type and a display name forwarded
      // separately; this class does not keep them consistent with one another.
      get
      { return mContactItem.Email1Address; }
      set
      { mContactItem.Email1Address = value; }
    }

    /// <summary>
    /// Address type (such as EX or SMTP) of the first e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Address type (such as EX or SMTP) of the first e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email1AddressType
    {
      // The type string is forwarded as given; nothing here checks that it matches the form of
      // Email1Address.
      get
      { return mContactItem.Email1AddressType; }
      set
      { mContactItem.Email1AddressType = value; }
    }

    /// <summary>
    /// Display name of the first e-mail address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Display name of the first e-mail address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email1DisplayName
    {
      // Display name for slot one can differ freely from the address; no value is derived from the
      // other here.
      get
      { return mContactItem.Email1DisplayName; }
      set
      { mContactItem.Email1DisplayName = value; }
    }

    /// <summary>
    /// E-mail address of the second e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "E-mail address of the second e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email2Address
    {
      // Slot two mirrors slot one's three-property layout, each call going straight to the item.
      get
      { return mContactItem.Email2Address; }
      set
      { mContactItem.Email2Address = value; }
    }

    /// <summary>
    /// Address type (such as EX or SMTP) of the second e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Address type (such as EX or SMTP) of the second e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email2AddressType
    {
      // Type of the second slot, forwarded without checking against Email2Address.
      get
      { return mContactItem.Email2AddressType; }
      set
      { mContactItem.Email2AddressType = value; }
    }

    /// <summary>
    /// Display name of the second e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Display name of the second e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email2DisplayName
    {
      // Display name for slot two, independent of the address string.
      get
      { return mContactItem.Email2DisplayName; }
      set
      { mContactItem.Email2DisplayName = value; }
    }

    /// <summary>
    /// E-mail address of the third e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "E-mail address of the third e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email3Address
    {
      // Slot three is the last of the fixed e-mail slots this class forwards.
      get
      { return mContactItem.Email3Address; }
      set
      { mContactItem.Email3Address = value; }
    }

    /// <summary>
    /// Address type (such as EX or SMTP) of the third e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Address type (such as EX or SMTP) of the third e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email3AddressType
    {
      // Type of the third slot, passed through unchecked.
      get
      { return mContactItem.Email3AddressType; }
      set
      { mContactItem.Email3AddressType = value; }
    }

    /// <summary>
    /// Display name of the third e-mail entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Display name of the third e-mail entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Email3DisplayName
    {
      // Display name for slot three, forwarded unchanged.
      get
      { return mContactItem.Email3DisplayName; }
      set
      { mContactItem.Email3DisplayName = value; }
    }

    /// <summary>
    /// Default keyword string assigned to the contact when it is filed.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Default keyword string assigned to the contact when it is filed." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string FileAs
    {
      // FileAs is written directly; this class never recomputes it when name fields change.
      get
      { return mContactItem.FileAs; }
      set
      { mContactItem.FileAs = value; }
    }

    /// <summary>
    /// First name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "First name for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string FirstName
    {
      // FirstName is one of the parts feeding FullName and the composite read-only names; any
      // recomputation happens inside Outlook.
      get
      { return mContactItem.FirstName; }
      set
      { mContactItem.FirstName = value; }
    }

    /// <summary>
    /// Whole, unparsed full name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Whole, unparsed full name for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string FullName
    {
      // The whole name and the part properties are forwarded separately; any parsing of a full
      // name into first, middle and last parts happens inside Outlook, not here.
      get
      { return mContactItem.FullName; }
      set
      { mContactItem.FullName = value; }
    }

    /// <summary>
    /// Concatenated full name and company of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Concatenated full name and company of the contact." )]
    [Browsable( false )]
    public string FullNameAndCompany
    {
      // Read-only composite, the reverse order of CompanyAndFullName.
      get
      { return mContactItem.FullNameAndCompany; }
    }

    /// <summary>
    /// Gender of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Gender of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public Outlook.OlGender Gender
    {
      // Gender uses the interop OlGender enumeration directly, so no mapping to other values
      // exists in this class.
      get
      { return mContactItem.Gender; }
      set
      { mContactItem.Gender = value; }
    }

    /// <summary>
    /// Government Id number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Government Id number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string GovernmentIdNumber
    {
      // Forwards to the interop property GovernmentIDNumber, so the casing of this member's name
      // differs from the one it wraps.
      get
      { return mContactItem.GovernmentIDNumber; }
      set
      { mContactItem.GovernmentIDNumber = value; }
    }

    /// <summary>
    /// Indicates whether contact has an associated picture. Not supported on Office XP.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Indicates whether contact has an associated picture. Not supported on Office XP." )]
    [Browsable( false )]
    public bool HasPicture
    {
      // Read fresh on every access with no cached value, so it is the place to check the effect of
      // AddPicture and RemovePicture.
      get
      { return mContactItem.HasPicture; }
    }

    /// <summary>
    /// Hobby for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Hobby for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Hobby
    {
      // Hobby pass-through, a single free-text string.
      get
      { return mContactItem.Hobby; }
      set
      { mContactItem.Hobby = value; }
    }

    /// <summary>
    /// Second home telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Second home telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Home2TelephoneNumber
    {
      // Second home number, separate from HomeTelephoneNumber.
      get
      { return mContactItem.Home2TelephoneNumber; }
      set
      { mContactItem.Home2TelephoneNumber = value; }
    }

    /// <summary>
    /// Full, unparsed text of the home address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Full, unparsed text of the home address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeAddress
    {
      // Whole home address, forwarded independently of the home address parts below it.
      get
      { return mContactItem.HomeAddress; }
      set
      { mContactItem.HomeAddress = value; }
    }

    /// <summary>
    /// City portion of the home address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "City portion of the home address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeAddressCity
    {
      // Home city pass-through; changes reach the item one property at a time.
      get
      { return mContactItem.HomeAddressCity; }
      set
      { mContactItem.HomeAddressCity = value; }
    }

    /// <summary>
    /// Country/region portion of the home address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Country/region portion of the home address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeAddressCountry
    {
      // Home country as free text, with no code lookup here.
      get
      { return mContactItem.HomeAddressCountry; }
      set
      { mContactItem.HomeAddressCountry = value; }
    }

    /// <summary>
    /// Postal code (zip code) portion of the home address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Postal code (zip code) portion of the home address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeAddressPostalCode
    {
      // Home postal code kept as a string.
      get
      { return mContactItem.HomeAddressPostalCode; }
      set
      { mContactItem.HomeAddressPostalCode = value; }
    }

    /// <summary>
    /// Post office box number portion of the home address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Post office box number portion of the home address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeAddressPostOfficeBox
    {
      // Home PO box pass-through.
      get
      { return mContactItem.HomeAddressPostOfficeBox; }
      set
      { mContactItem.HomeAddressPostOfficeBox = value; }
    }

    /// <summary>
    /// State portion of the home address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "State portion of the home address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeAddressState
    {
      // Home state as free text.
      get
      { return mContactItem.HomeAddressState; }
      set
      { mContactItem.HomeAddressState = value; }
    }

    /// <summary>
    /// Street portion of the home address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Street portion of the home address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeAddressStreet
    {
      // Home street, one part of HomeAddress.
      get
      { return mContactItem.HomeAddressStreet; }
      set
      { mContactItem.HomeAddressStreet = value; }
    }

    /// <summary>
    /// Home fax number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Home fax number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeFaxNumber
    {
      // Home fax pass-through.
      get
      { return mContactItem.HomeFaxNumber; }
      set
      { mContactItem.HomeFaxNumber = value; }
    }

    /// <summary>
    /// First home telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "First home telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string HomeTelephoneNumber
    {
      // First home number, kept apart from Home2TelephoneNumber.
      get
      { return mContactItem.HomeTelephoneNumber; }
      set
      { mContactItem.HomeTelephoneNumber = value; }
    }

    /// <summary>
    /// Contact's Microsoft Instant Messenger address.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Contact's Microsoft Instant Messenger address." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string IMAddress
    {
      // IM address is forwarded as a plain string without format checks.
      get
      { return mContactItem.IMAddress; }
      set
      { mContactItem.IMAddress = value; }
    }

    /// <summary>
    /// Indicates the relative importance level for the Outlook contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Indicates the relative importance level for the Outlook contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public Outlook.OlImportance Importance
    {
      // Importance uses the interop OlImportance enumeration unchanged.
      get
      { return mContactItem.Importance; }
      set
      { mContactItem.Importance = value; }
    }

    /// <summary>
    /// Initials for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Initials for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Initials
    {
      // Initials are stored as given and not derived from the name fields here.
      get
      { return mContactItem.Initials; }
      set
      { mContactItem.Initials = value; }
    }

    /// <summary>
    /// Determines if the contact is in conflict.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Determines if the contact is in conflict." )]
    [Browsable( false )]
    public bool IsConflict
    {
      // Conflict state is reported by Outlook, so only a getter is exposed.
      get
      { return mContactItem.IsConflict; }
    }

    /// <summary>
    /// ISDN number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "ISDN number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string ISDNNumber
    {
      // ISDN number pass-through.
      get
      { return mContactItem.ISDNNumber; }
      set
      { mContactItem.ISDNNumber = value; }
    }

    /// <summary>
    /// Job title for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Job title for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string JobTitle
    {
      // Job title pass-through.
      get
      { return mContactItem.JobTitle; }
      set
      { mContactItem.JobTitle = value; }
    }

    /// <summary>
    /// Language in which the contact writes messages.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Language in which the contact writes messages." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Language
    {
      // Language is a free-text string, not a culture object.
      get
      { return mContactItem.Language; }
      set
      { mContactItem.Language = value; }
    }

    /// <summary>
    /// Concatenated last name, first name, middle name, and suffix of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Concatenated last name, first name, middle name, and suffix of the contact." )]
    [Browsable( false )]
    public string LastFirstAndSuffix
    {
      // Read-only composite that includes the suffix; change LastName, FirstName, MiddleName or
      // Suffix to alter it.
      get
      { return mContactItem.LastFirstAndSuffix; }
    }

    /// <summary>
    /// Concatenated last name, first name, and middle name of the contact with no space between the last name and the first name.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Concatenated last name, first name, and middle name of the contact with no space between the last name and the first name." )]
    [Browsable( false )]
    public string LastFirstNoSpace
    {
      // Read-only composite without a space between the last and first names.
      get
      { return mContactItem.LastFirstNoSpace; }
    }

    /// <summary>
    /// Concatenated last name, first name, and suffix of the user without a space.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Concatenated last name, first name, and suffix of the user without a space." )]
    [Browsable( false )]
    public string LastFirstNoSpaceAndSuffix
    {
      // Read-only composite that adds the suffix to the no-space form.
      get
      { return mContactItem.LastFirstNoSpaceAndSuffix; }
    }

    /// <summary>
    /// Concatenated last name, first name, and middle name of the contact with spaces between them.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Concatenated last name, first name, and middle name of the contact with spaces between them." )]
    [Browsable( false )]
    public string LastFirstSpaceOnly
    {
      // Read-only composite using spaces only as separators.
      get
      { return mContactItem.LastFirstSpaceOnly; }
    }

    /// <summary>
    /// Date and time that the Outlook contact was last modified.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Date and time that the Outlook contact was last modified." )]
    [Browsable( false )]
    public DateTime LastModificationTime
    {
      // Maintained by Outlook, so only a getter is exposed.
      get
      { return mContactItem.LastModificationTime; }
    }

    /// <summary>
    /// Last name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Last name for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string LastName
    {
      // LastName feeds every Last-first composite property above.
      get
      { return mContactItem.LastName; }
      set
      { mContactItem.LastName = value; }
    }

    /// <summary>
    /// Concatenated last name and first name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Concatenated last name and first name for the contact." )]
    [Browsable( false )]
    public string LastNameAndFirstName
    {
      // Read-only composite of the last and first names.
      get
      { return mContactItem.LastNameAndFirstName; }
    }

    /// <summary>
    /// Full, unparsed selected mailing address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Full, unparsed selected mailing address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MailingAddress
    {
      // MailingAddress and its part properties act on the selected mailing address, the one
      // SelectedMailingAddress reports, so the same write can land in a different address when
      // that setting differs.
      get
      { return mContactItem.MailingAddress; }
      set
      { mContactItem.MailingAddress = value; }
    }

    /// <summary>
    /// City name portion of the selected mailing address of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "City name portion of the selected mailing address of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MailingAddressCity
    {
      // City of the selected mailing address; which address that is depends on
      // SelectedMailingAddress at the time of the call.
      get
      { return mContactItem.MailingAddressCity; }
      set
      { mContactItem.MailingAddressCity = value; }
    }

    /// <summary>
    /// Country/region code portion of the selected mailing address of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Country/region code portion of the selected mailing address of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MailingAddressCountry
    {
      // Country part of the selected mailing address, passed through as text.
      get
      { return mContactItem.MailingAddressCountry; }
      set
      { mContactItem.MailingAddressCountry = value; }
    }

    /// <summary>
    /// Postal code (zip code) portion of the selected mailing address of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Postal code (zip code) portion of the selected mailing address of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MailingAddressPostalCode
    {
      // Postal code of the selected mailing address, kept as a string.
      get
      { return mContactItem.MailingAddressPostalCode; }
      set
      { mContactItem.MailingAddressPostalCode = value; }
    }

    /// <summary>
    /// Post office box number portion of the selected mailing address of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Post office box number portion of the selected mailing address of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MailingAddressPostOfficeBox
    {
      // PO box of the selected mailing address.
      get
      { return mContactItem.MailingAddressPostOfficeBox; }
      set
      { mContactItem.MailingAddressPostOfficeBox = value; }
    }

    /// <summary>
    /// State code portion for the selected mailing address of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "State code portion for the selected mailing address of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MailingAddressState
    {
      // State of the selected mailing address.
      get
      { return mContactItem.MailingAddressState; }
      set
      { mContactItem.MailingAddressState = value; }
    }

    /// <summary>
    /// Street address portion of the selected mailing address of the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Street address portion of the selected mailing address of the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MailingAddressStreet
    {
      // Street of the selected mailing address.
      get
      { return mContactItem.MailingAddressStreet; }
      set
      { mContactItem.MailingAddressStreet = value; }
    }

    /// <summary>
    /// Manager name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Manager name for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string ManagerName
    {
      // Manager name pass-through.
      get
      { return mContactItem.ManagerName; }
      set
      { mContactItem.ManagerName = value; }
    }

    /// <summary>
    /// Middle name for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Middle name for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MiddleName
    {
      // MiddleName feeds FullName and the composite names, as derived by the item.
      get
      { return mContactItem.MiddleName; }
      set
      { mContactItem.MiddleName = value; }
    }

    /// <summary>
    /// Mobile telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Mobile telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string MobileTelephoneNumber
    {
      // Mobile number pass-through.
      get
      { return mContactItem.MobileTelephoneNumber; }
      set
      { mContactItem.MobileTelephoneNumber = value; }
    }

    /// <summary>
    /// Nickname for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Nickname for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string NickName
    {
      // Nickname pass-through.
      get
      { return mContactItem.NickName; }
      set
      { mContactItem.NickName = value; }
    }

    /// <summary>
    /// Office location (for example, Building 1 Room 1 or Suite 123) for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Office location (for example, Building 1 Room 1 or Suite 123) for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OfficeLocation
    {
      // Office location is free text forwarded unchanged.
      get
      { return mContactItem.OfficeLocation; }
      set
      { mContactItem.OfficeLocation = value; }
    }

    /// <summary>
    /// Full, unparsed other address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Full, unparsed other address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherAddress
    {
      // Whole other address, forwarded independently of its parts.
      get
      { return mContactItem.OtherAddress; }
      set
      { mContactItem.OtherAddress = value; }
    }

    /// <summary>
    /// City portion of the other address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "City portion of the other address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherAddressCity
    {
      // Other address city pass-through.
      get
      { return mContactItem.OtherAddressCity; }
      set
      { mContactItem.OtherAddressCity = value; }
    }

    /// <summary>
    /// Country/region portion of the other address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Country/region portion of the other address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherAddressCountry
    {
      // Other address country as free text.
      get
      { return mContactItem.OtherAddressCountry; }
      set
      { mContactItem.OtherAddressCountry = value; }
    }

    /// <summary>
    /// Postal code (zip code) portion of the other address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Postal code (zip code) portion of the other address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherAddressPostalCode
    {
      // Other address postal code kept as a string.
      get
      { return mContactItem.OtherAddressPostalCode; }
      set
      { mContactItem.OtherAddressPostalCode = value; }
    }

    /// <summary>
    /// Post office box portion of the other address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Post office box portion of the other address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherAddressPostOfficeBox
    {
      // Other address PO box pass-through.
      get
      { return mContactItem.OtherAddressPostOfficeBox; }
      set
      { mContactItem.OtherAddressPostOfficeBox = value; }
    }

    /// <summary>
    /// State portion of the other address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "State portion of the other address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherAddressState
    {
      // Other address state pass-through.
      get
      { return mContactItem.OtherAddressState; }
      set
      { mContactItem.OtherAddressState = value; }
    }

    /// <summary>
    /// Street portion of the other address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Street portion of the other address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherAddressStreet
    {
      // Other address street pass-through.
      get
      { return mContactItem.OtherAddressStreet; }
      set
      { mContactItem.OtherAddressStreet = value; }
    }

    /// <summary>
    /// Other fax number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Other fax number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherFaxNumber
    {
      // Other fax pass-through.
      get
      { return mContactItem.OtherFaxNumber; }
      set
      { mContactItem.OtherFaxNumber = value; }
    }

    /// <summary>
    /// Other telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Other telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string OtherTelephoneNumber
    {
      // Other telephone pass-through.
      get
      { return mContactItem.OtherTelephoneNumber; }
      set
      { mContactItem.OtherTelephoneNumber = value; }
    }

    /// <summary>
    /// Pager number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Pager number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string PagerNumber
    {
      // Pager number pass-through.
      get
      { return mContactItem.PagerNumber; }
      set
      { mContactItem.PagerNumber = value; }
    }

    /// <summary>
    /// URL of the personal Web page for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "URL of the personal Web page for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string PersonalHomePage
    {
      // Personal web page URL stored as a plain string.
      get
      { return mContactItem.PersonalHomePage; }
      set
      { mContactItem.PersonalHomePage = value; }
    }

    /// <summary>
    /// Primary telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Primary telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string PrimaryTelephoneNumber
    {
      // Primary number is its own item field, separate from the business and home numbers.
      get
      { return mContactItem.PrimaryTelephoneNumber; }
      set
      { mContactItem.PrimaryTelephoneNumber = value; }
    }

    /// <summary>
    /// Profession for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Profession for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Profession
    {
      // Profession pass-through.
      get
      { return mContactItem.Profession; }
      set
      { mContactItem.Profession = value; }
    }

    /// <summary>
    /// Radio telephone number for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Radio telephone number for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string RadioTelephoneNumber
    {
      // Radio telephone pass-through.
      get
      { return mContactItem.RadioTelephoneNumber; }
      set
      { mContactItem.RadioTelephoneNumber = value; }
    }

    /// <summary>
    /// Referral name entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Referral name entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string ReferredBy
    {
      // Referral name pass-through.
      get
      { return mContactItem.ReferredBy; }
      set
      { mContactItem.ReferredBy = value; }
    }

    /// <summary>
    /// Indicates whether Outlook contact has not been modified since the last save.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Indicates whether Outlook contact has not been modified since the last save." )]
    [Browsable( false )]
    public bool Saved
    {
      // Saved is read live from the item; setter writes here clear it, and Save sets it again.
      get
      { return mContactItem.Saved; }
    }

    /// <summary>
    /// Type of the mailing address for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Type of the mailing address for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public Outlook.OlMailingAddress SelectedMailingAddress
    {
      // The interop OlMailingAddress value chosen here decides which address the MailingAddress
      // properties act on.
      get
      { return mContactItem.SelectedMailingAddress; }
      set
      { mContactItem.SelectedMailingAddress = value; }
    }

    /// <summary>
    /// Sensitivity for the Outlook contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Sensitivity for the Outlook contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public Outlook.OlSensitivity Sensitivity
    {
      // Sensitivity uses the interop OlSensitivity enumeration unchanged.
      get
      { return mContactItem.Sensitivity; }
      set
      { mContactItem.Sensitivity = value; }
    }

    /// <summary>
    /// Spouse name entry for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Spouse name entry for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Spouse
    {
      // Spouse pass-through.
      get
      { return mContactItem.Spouse; }
      set
      { mContactItem.Spouse = value; }
    }

    /// <summary>
    /// Subject for the Outlook contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Subject for the Outlook contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Subject
    {
      // Subject pass-through; for contacts the item may also keep it in line with its name fields.
      get
      { return mContactItem.Subject; }
      set
      { mContactItem.Subject = value; }
    }

    /// <summary>
    /// Name suffix (such as Jr., III, or Ph.D.) for the specified contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Name suffix (such as Jr., III, or Ph.D.) for the specified contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Suffix
    {
      // Suffix feeds LastFirstAndSuffix and LastFirstNoSpaceAndSuffix.
      get
      { return mContactItem.Suffix; }
      set
      { mContactItem.Suffix = value; }
    }

    /// <summary>
    /// Title for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Title for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string Title
    {
      // Title pass-through, separate from JobTitle.
      get
      { return mContactItem.Title; }
      set
      { mContactItem.Title = value; }
    }

    /// <summary>
    /// Indicates whether Outlook contact has not been opened (read).
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Indicates whether Outlook contact has not been opened (read)." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public bool UnRead
    {
      get
      {
        // A null body short-circuits to true without consulting the item's own UnRead flag. For
        // example, a contact whose Body comes back null reports true even after the setter below
        // has written false.
        if( mContactItem.Body == null )
          return true;

        // Only when a body is present does the getter return the item's flag; each read therefore
        // costs an extra COM call for Body first.
        return mContactItem.UnRead;
      }
      // The setter has no matching body check and always writes the item's flag directly.
      set
      { mContactItem.UnRead = value; }
    }

    /// <summary>
    /// URL of the Web page for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "URL of the Web page for the contact." )]
    [Browsable( false )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public string WebPage
    {
      // Web page URL stored as a plain string.
      get
      { return mContactItem.WebPage; }
      set
      { mContactItem.WebPage = value; }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Adds a logo picture to the current Electronic Business Card of the contact. Not supported on Office XP.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Adds a logo picture to the current Electronic Business Card of the contact. Not supported on Office XP." )]
    public void AddPicture( string path )
    {
      // The path is handed to Outlook unchecked, so a missing file or unsupported format surfaces
      // as whatever COM exception Outlook raises, and a missing item throws NullReferenceException
      // first.
      mContactItem.AddPicture( path );
    }

    /// <summary>
    /// Closes and optionally saves changes to the Outlook contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Closes and optionally saves changes to the Outlook contact." )]
    public void Close( Outlook.OlInspectorClose saveMode )
    {
      // Only the item is closed; mContactItem keeps its reference, so this wrapper stays populated
      // and a later ReleaseOfficeInstance calls Close again with olDiscard.
      mContactItem.Close( saveMode );
    }

    /// <summary>
    /// Creates another instance of this contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Creates another instance of this contact." )]
    public MicrosoftOutlookContact Copy()
    {
      // Copy on the item returns an untyped object, so the result is type-tested before wrapping.
      object contactItem = mContactItem.Copy();
      // A result that is not a ContactItem yields null rather than an exception, so callers must
      // check the return value. The copy is wrapped through the public constructor, which marks it
      // as not manually created, so releasing it never forces collection passes.
      if( contactItem is Outlook.ContactItem )
        return new MicrosoftOutlookContact( contactItem as Outlook.ContactItem );

      return null;
    }

    /// <summary>
    /// Deletes instance of this contact. No access
    /// to this contact should be made after calling
    /// this method.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Deletes instance of this contact. No access to this contact should be made after calling this method." )]
    public void Delete()
    {
      // mContactItem keeps pointing at the deleted item afterwards, and a later
      // ReleaseOfficeInstance or New still calls Close on it.
      mContactItem.Delete();
    }

    /// <summary>
    /// Displays a new Inspector for the contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Displays a new Inspector for the contact." )]
    public void Display( bool modal )
    {
      // With modal true, Outlook's Display waits until the inspector closes; with false it returns
      // at once.
      mContactItem.Display( modal );
    }

    /// <summary>
    /// Forwards the contact as a virtual calendar item.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Forwards the contact as a virtual calendar item." )]
    public MicrosoftOutlookMail Forward()
    {
      // The mail item returned by ForwardAsVcard is wrapped in a new MicrosoftOutlookMail on every
      // call, with false as its second argument; the contact itself stays held by this wrapper.
      return new MicrosoftOutlookMail( mContactItem.ForwardAsVcard(), false );
    }

    /// <summary>
    /// Moves this contact to a new folder (use \ character to separate sub-folders).
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Moves this contact to a new folder (use \\ character to separate sub-folders)." )]
    public MicrosoftOutlookContact Move( string folder )
    {
      // The folder path string is resolved against the item's own session by
      // OfficeHelper.GetMAPIFolder before the move, and it is passed through as given.
      Outlook.MAPIFolder newFolder = OfficeHelper.GetMAPIFolder( mContactItem.Session, folder );

      // The moved item comes back as an untyped object. This wrapper's mContactItem is left
      // unchanged, so further work on the moved contact goes through the returned wrapper.
      object contactItem = mContactItem.Move( newFolder );
      // A result that is not a ContactItem yields null, and the new wrapper, like one from Copy,
      // is marked as not manually created.
      if( contactItem is Outlook.ContactItem )
        return new MicrosoftOutlookContact( contactItem as Outlook.ContactItem );

      return null;
    }

    /// <summary>
    /// Creates a new contact and assigns it to this instance.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Creates a new contact and assigns it to this instance." )]
    public void New()
    {
      // Release must run first, because CreateOfficeInstance does nothing while mContactItem is
      // set; without this step New would keep the old contact. Releasing closes the old item with
      // olDiscard, so its unsaved edits are lost.
      ReleaseOfficeInstance();

      // Builds the replacement through the same path as first-time creation, which constructs a
      // new ApplicationClass object each time.
      CreateOfficeInstance();
    }

    /// <summary>
    /// Prints the Outlook contact using all default settings.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Prints the Outlook contact using all default settings." )]
    public void PrintOut()
    {
      // Prints with Outlook's defaults; there is no parameter for printer or layout.
      mContactItem.PrintOut();
    }

    /// <summary>
    /// Removes a picture from this contact. Not supported on Office XP.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Removes a picture from this contact. Not supported on Office XP." )]
    public void RemovePicture()
    {
      // Removes the picture on the item; HasPicture reflects the result on its next read.
      mContactItem.RemovePicture();
    }

    /// <summary>
    /// Saves this contact to the current or pre-defined folder.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Saves this contact to the current or pre-defined folder." )]
    public void Save()
    {
      // Commits assignments made through the setters, so a later release with olDiscard no longer
      // drops them.
      mContactItem.Save();
    }

    /// <summary>
    /// Displays the Show Categories dialog box, allowing to select categories that correspond to the subject of this contact.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.Recorder )]
    [Description( "Displays the Show Categories dialog box, allowing to select categories that correspond to the subject of this contact." )]
    public void ShowCategoriesDialog()
    {
      // Opens Outlook's interactive dialog; the Categories property reads whatever the user picks
      // there.
      mContactItem.ShowCategoriesDialog();
    }

    #endregion Public Methods

    /// <summary>
    /// Indicates whether Outlook instance is running.
    /// </summary>
    [Browsable( false )]
    public override bool IsRunning
    {
      // Defers entirely to the base class; the override adds only the Browsable(false) attribute.
      get
      { return base.IsRunning; }
    }

    /// <summary>
    /// Visible property of Outlook remains true during the entire lifetime of the running Outlook instance.
    /// This is required by Outlook for many of its operations, like viewing messages, calling objects' Display methods, etc.
    /// Note that Outlook will still open/close its objects dynamically to ensure that you meet their expectations and
    /// see what you want to see at all appropriate times.
    /// </summary>
    [Browsable( false )]
    [MemberVisibility( MemberVisibilityLevel.InternalUseOnly )]
    [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
    public override bool Visible
    {
      // Always true regardless of window state; nothing here queries the application.
      get
      { return true; }
      // Assignments are ignored, so setting Visible to false has no effect and it still reads back
      // true.
      set
      {
      }
    }

    /// <summary>
    /// Microsoft Outlook version.
    /// </summary>
    [Description( "Microsoft Outlook version." )]
    [Browsable( false )]
    public override string Version
    {
      // Guards against a missing item and returns String.Empty in that case; otherwise it asks the
      // item's application for its version string on every read.
      get
      { return mContactItem != null ? mContactItem.Application.Version : String.Empty; }
    }

    #region Internal Methods

    /// <summary>
    /// Determines whether this facade can create a new Office instance.
    /// </summary>
    /// <returns></returns>
    [MemberVisibility( MemberVisibilityLevel.InternalUseOnly )]
    public override bool CanCreateOfficeInstance()
    {
      // Unconditionally true; CreateOfficeInstance itself decides whether anything needs creating.
      return true;
    }

    /// <summary>
    /// Creates new instance of Outlook application.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.InternalUseOnly )]
    public override void CreateOfficeInstance()
    {
      // Creation is skipped when an item already exists, including one wrapped through the
      // constructor. Repeated calls therefore do nothing, which is why New releases first.
      if( mContactItem == null )
      {
        // Runs before any Outlook COM object is constructed, so an exception from it leaves
        // mContactItem null.
        EnsureOffice();

        // The application object lives only in this local; afterwards it is reachable through
        // mContactItem.Application, the route OutlookApplication and Version take.
        Outlook._Application outlookAppInstance = new Outlook.ApplicationClass();
        // The as cast turns a result of any other type into null instead of throwing, which the
        // check below catches.
        mContactItem = outlookAppInstance.CreateItem( Outlook.OlItemType.olContactItem ) as Outlook._ContactItem;
        
        // On failure mContactItem is null again, so a later call repeats the whole sequence; the
        // application object created above is simply dropped.
        if( mContactItem == null )
          throw new OfficeException( "Failed to create an Outlook contact item." );
      }
    }

    /// <summary>
    /// Releases unmanaged Outlook contact item instance.
    /// </summary>
    [MemberVisibility( MemberVisibilityLevel.InternalUseOnly )]
    public override void ReleaseOfficeInstance()
    {
      // There is nothing to release when no item exists, so a second call, or a call before
      // creation, returns immediately.
      if( mContactItem == null )
        return;

      // olDiscard closes without saving, so setter changes not followed by Save are lost here,
      // both on New and on final release.
      mContactItem.Close( Outlook.OlInspectorClose.olDiscard );
      // Clearing the field returns the wrapper to its empty state: OutlookApplication and Version
      // then report null and String.Empty, and the pass-through members throw until the next
      // creation.
      mContactItem = null;

      // Forced collection runs only for wrappers built through the parameterless constructor;
      // wrappers around caller-supplied items, including results of Copy and Move, skip it.
      if( mManuallyCreated )
      {
        // The collect-and-wait rounds let the runtime finalize the dropped COM wrappers, and they
        // block the calling thread until the finalizer queue drains.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // The second round reclaims objects that became unreachable only once the first round's
        // finalizers had run.
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }

    /// <summary>
    /// Performs post-instantiation duties after the RaltaRix Studio
    /// has fully initialized the enclosing node.
    /// </summary>
    /// <param name="sender">Parent node.</param>
    [MemberVisibility( MemberVisibilityLevel.InternalUseOnly )]
    public override void OnInitializationComplete( object sender )
    {
      // The flag is set before the base method runs, so the base initialization already sees it as
      // true.
      mCheckOutlook = true;
      base.OnInitializationComplete( sender );
    }

    #endregion Internal Methods

    /// <summary>
    /// Outlook contact item
    /// </summary>
    private Outlook._ContactItem mContactItem;

    /// <summary>
    /// Indicates whether the contact item was explicitly created.
    /// </summary>
    private bool mManuallyCreated;
	}
}
