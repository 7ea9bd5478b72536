// Stands in for Microsoft.Office.Interop.Outlook.dll: the COM interop interfaces of Microsoft Outlook.
// Outlook implements them through COM, which this machine does not have; here they are plain interfaces with
// the members the product calls.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        object CreateItem(OlItemType p0);
        object DefaultProfileName { get; }
        NameSpace GetNamespace(string p0);
        void Quit();
        NameSpace Session { get; }
        string Version { get; }
    }

    public interface Application : _Application, ApplicationEvents_10_Event
    {
    }

    public interface ApplicationEvents_10_Event
    {
    }

    public interface NameSpace
    {
        object GetItemFromID(string p0, object p1);
        void Logon(object p0, string p1, object p2, object p3);
        MAPIFolder GetDefaultFolder(OlDefaultFolders p0);
        Folders Folders { get; }
    }

    public interface MAPIFolder
    {
        void Display();
        Items Items { get; }
        string Name { get; }
        Folders Folders { get; }
    }

    public interface Folders : IEnumerable
    {
        int Count { get; }
    }

    public interface Items : IEnumerable
    {
        Items Restrict(string p0);
        object Find(string p0);
    }

    public interface _MailItem
    {
        Application Application { get; }
        Attachments Attachments { get; }
        string BCC { get; set; }
        string Body { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string Categories { get; set; }
        string CC { get; set; }
        void Close(OlInspectorClose p0);
        object Copy();
        System.DateTime CreationTime { get; }
        System.DateTime DeferredDeliveryTime { get; set; }
        void Delete();
        bool DeleteAfterSubmit { get; set; }
        void Display(bool p0);
        OlDownloadState DownloadState { get; }
        object EntryID { get; }
        System.DateTime ExpiryTime { get; set; }
        string FlagRequest { get; set; }
        MailItem Forward();
        string HTMLBody { get; set; }
        OlImportance Importance { get; set; }
        System.DateTime LastModificationTime { get; }
        object Move(MAPIFolder p0);
        bool OriginatorDeliveryReportRequested { get; set; }
        void PrintOut();
        bool ReadReceiptRequested { get; set; }
        System.DateTime ReceivedTime { get; }
        Recipients Recipients { get; }
        bool ReminderOverrideDefault { get; set; }
        bool ReminderSet { get; set; }
        System.DateTime ReminderTime { get; set; }
        MailItem Reply();
        MailItem ReplyAll();
        string ReplyRecipientNames { get; }
        Recipients ReplyRecipients { get; }
        void Save();
        bool Saved { get; }
        void Send();
        string SenderEmailAddress { get; }
        string SenderName { get; }
        OlSensitivity Sensitivity { get; set; }
        bool Sent { get; }
        System.DateTime SentOn { get; }
        string SentOnBehalfOfName { get; set; }
        NameSpace Session { get; }
        void ShowCategoriesDialog();
        string Subject { get; set; }
        string To { get; set; }
        bool UnRead { get; set; }
        string VotingResponse { get; set; }
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
        object Subject { get; }
    }

    public interface _TaskItem
    {
        int ActualWork { get; set; }
        Application Application { get; }
        string Body { get; set; }
        string CardData { get; set; }
        string Categories { get; set; }
        void ClearRecurrencePattern();
        void Close(OlInspectorClose p0);
        bool Complete { get; set; }
        string ContactNames { get; set; }
        object Copy();
        System.DateTime CreationTime { get; }
        System.DateTime DateCompleted { get; set; }
        OlTaskDelegationState DelegationState { get; }
        string Delegator { get; }
        void Delete();
        void Display(bool p0);
        OlDownloadState DownloadState { get; }
        System.DateTime DueDate { get; set; }
        RecurrencePattern GetRecurrencePattern();
        OlImportance Importance { get; set; }
        bool IsConflict { get; }
        bool IsRecurring { get; }
        System.DateTime LastModificationTime { get; }
        void MarkComplete();
        object Move(MAPIFolder p0);
        string Owner { get; set; }
        OlTaskOwnership Ownership { get; }
        int PercentComplete { get; set; }
        void PrintOut();
        Recipients Recipients { get; }
        bool ReminderOverrideDefault { get; set; }
        bool ReminderSet { get; set; }
        System.DateTime ReminderTime { get; set; }
        TaskItem Respond(OlTaskResponse p0, object p1, object p2);
        OlTaskResponse ResponseState { get; }
        string Role { get; set; }
        void Save();
        bool Saved { get; }
        string SchedulePlusPriority { get; set; }
        void Send();
        OlSensitivity Sensitivity { get; set; }
        NameSpace Session { get; }
        void ShowCategoriesDialog();
        bool SkipRecurrence();
        System.DateTime StartDate { get; set; }
        OlTaskStatus Status { get; set; }
        string StatusOnCompletionRecipients { get; set; }
        void StatusReport();
        string StatusUpdateRecipients { get; set; }
        string Subject { get; set; }
        bool TeamTask { get; set; }
        int TotalWork { get; set; }
        bool UnRead { get; set; }
    }

    public interface TaskItem : _TaskItem, ItemEvents_10_Event
    {
    }

    public interface _NoteItem
    {
        Application Application { get; }
        string Body { get; set; }
        string Categories { get; set; }
        void Close(OlInspectorClose p0);
        object Copy();
        System.DateTime CreationTime { get; }
        void Display(bool p0);
        OlDownloadState DownloadState { get; }
        int Height { get; set; }
        System.DateTime LastModificationTime { get; }
        int Left { get; set; }
        object Move(MAPIFolder p0);
        void PrintOut();
        void Save();
        bool Saved { get; }
        NameSpace Session { get; }
        string Subject { get; }
        int Top { get; set; }
        int Width { get; set; }
    }

    public interface NoteItem : _NoteItem
    {
    }

    public interface _ContactItem
    {
        string Account { get; set; }
        void AddPicture(string p0);
        System.DateTime Anniversary { get; set; }
        Application Application { get; }
        string AssistantName { get; set; }
        string AssistantTelephoneNumber { get; set; }
        System.DateTime Birthday { get; set; }
        string Body { get; set; }
        string Business2TelephoneNumber { get; set; }
        string BusinessAddress { get; set; }
        string BusinessAddressCity { get; set; }
        string BusinessAddressCountry { get; set; }
        string BusinessAddressPostalCode { get; set; }
        string BusinessAddressPostOfficeBox { get; set; }
        string BusinessAddressState { get; set; }
        string BusinessAddressStreet { get; set; }
        string BusinessFaxNumber { get; set; }
        string BusinessHomePage { get; set; }
        string BusinessTelephoneNumber { get; set; }
        string CallbackTelephoneNumber { get; set; }
        string CarTelephoneNumber { get; set; }
        string Categories { get; set; }
        string Children { get; set; }
        void Close(OlInspectorClose p0);
        string CompanyAndFullName { get; }
        string CompanyLastFirstNoSpace { get; }
        string CompanyMainTelephoneNumber { get; set; }
        string CompanyName { get; set; }
        string ComputerNetworkName { get; set; }
        object Copy();
        System.DateTime CreationTime { get; }
        string CustomerID { get; set; }
        void Delete();
        string Department { get; set; }
        void Display(bool p0);
        OlDownloadState DownloadState { get; }
        string Email1Address { get; set; }
        string Email1AddressType { get; set; }
        string Email1DisplayName { get; set; }
        string Email2Address { get; set; }
        string Email2AddressType { get; set; }
        string Email2DisplayName { get; set; }
        string Email3Address { get; set; }
        string Email3AddressType { get; set; }
        string Email3DisplayName { get; set; }
        string FileAs { get; set; }
        string FirstName { get; set; }
        MailItem ForwardAsVcard();
        string FullName { get; set; }
        string FullNameAndCompany { get; }
        OlGender Gender { get; set; }
        string GovernmentIDNumber { get; set; }
        bool HasPicture { get; }
        string Hobby { get; set; }
        string Home2TelephoneNumber { get; set; }
        string HomeAddress { get; set; }
        string HomeAddressCity { get; set; }
        string HomeAddressCountry { get; set; }
        string HomeAddressPostalCode { get; set; }
        string HomeAddressPostOfficeBox { get; set; }
        string HomeAddressState { get; set; }
        string HomeAddressStreet { get; set; }
        string HomeFaxNumber { get; set; }
        string HomeTelephoneNumber { get; set; }
        string IMAddress { get; set; }
        OlImportance Importance { get; set; }
        string Initials { get; set; }
        bool IsConflict { get; }
        string ISDNNumber { get; set; }
        string JobTitle { get; set; }
        string Language { get; set; }
        string LastFirstAndSuffix { get; }
        string LastFirstNoSpace { get; }
        string LastFirstNoSpaceAndSuffix { get; }
        string LastFirstSpaceOnly { get; }
        System.DateTime LastModificationTime { get; }
        string LastName { get; set; }
        string LastNameAndFirstName { get; }
        string MailingAddress { get; set; }
        string MailingAddressCity { get; set; }
        string MailingAddressCountry { get; set; }
        string MailingAddressPostalCode { get; set; }
        string MailingAddressPostOfficeBox { get; set; }
        string MailingAddressState { get; set; }
        string MailingAddressStreet { get; set; }
        string ManagerName { get; set; }
        string MiddleName { get; set; }
        string MobileTelephoneNumber { get; set; }
        object Move(MAPIFolder p0);
        string NickName { get; set; }
        string OfficeLocation { get; set; }
        string OtherAddress { get; set; }
        string OtherAddressCity { get; set; }
        string OtherAddressCountry { get; set; }
        string OtherAddressPostalCode { get; set; }
        string OtherAddressPostOfficeBox { get; set; }
        string OtherAddressState { get; set; }
        string OtherAddressStreet { get; set; }
        string OtherFaxNumber { get; set; }
        string OtherTelephoneNumber { get; set; }
        string PagerNumber { get; set; }
        string PersonalHomePage { get; set; }
        string PrimaryTelephoneNumber { get; set; }
        void PrintOut();
        string Profession { get; set; }
        string RadioTelephoneNumber { get; set; }
        string ReferredBy { get; set; }
        void RemovePicture();
        void Save();
        bool Saved { get; }
        OlMailingAddress SelectedMailingAddress { get; set; }
        OlSensitivity Sensitivity { get; set; }
        NameSpace Session { get; }
        void ShowCategoriesDialog();
        string Spouse { get; set; }
        string Subject { get; set; }
        string Suffix { get; set; }
        string Title { get; set; }
        bool UnRead { get; set; }
        string WebPage { get; set; }
    }

    public interface ContactItem : _ContactItem, ItemEvents_10_Event
    {
    }

    public interface _AppointmentItem
    {
        bool AllDayEvent { get; set; }
        Application Application { get; }
        string Body { get; set; }
        OlBusyStatus BusyStatus { get; set; }
        string Categories { get; set; }
        void ClearRecurrencePattern();
        void Close(OlInspectorClose p0);
        object Copy();
        System.DateTime CreationTime { get; }
        void Delete();
        void Display(bool p0);
        OlDownloadState DownloadState { get; }
        int Duration { get; set; }
        System.DateTime End { get; set; }
        MailItem ForwardAsVcal();
        RecurrencePattern GetRecurrencePattern();
        OlImportance Importance { get; set; }
        bool IsConflict { get; }
        bool IsRecurring { get; }
        System.DateTime LastModificationTime { get; }
        string Location { get; set; }
        OlMeetingStatus MeetingStatus { get; set; }
        string MeetingWorkspaceURL { get; }
        object Move(MAPIFolder p0);
        string OptionalAttendees { get; set; }
        string Organizer { get; }
        void PrintOut();
        Recipients Recipients { get; }
        OlRecurrenceState RecurrenceState { get; }
        int ReminderMinutesBeforeStart { get; set; }
        bool ReminderOverrideDefault { get; set; }
        System.DateTime ReplyTime { get; set; }
        string RequiredAttendees { get; set; }
        string Resources { get; set; }
        MeetingItem Respond(OlMeetingResponse p0, object p1, object p2);
        bool ResponseRequested { get; set; }
        OlResponseStatus ResponseStatus { get; }
        void Save();
        bool Saved { get; }
        void Send();
        OlSensitivity Sensitivity { get; set; }
        NameSpace Session { get; }
        void ShowCategoriesDialog();
        System.DateTime Start { get; set; }
        string Subject { get; set; }
        bool UnRead { get; set; }
    }

    public interface AppointmentItem : _AppointmentItem, ItemEvents_10_Event
    {
    }

    public interface MeetingItem
    {
    }

    public interface Attachment
    {
        void Delete();
        string FileName { get; }
        string PathName { get; }
        void SaveAsFile(string p0);
        int Size { get; }
    }

    public interface Attachments : IEnumerable
    {
        Attachment Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Recipients : IEnumerable
    {
    }

    public interface Recipient
    {
    }

    public interface RecurrencePattern
    {
    }

    public interface ItemEvents_10_Event
    {
    }

    public interface Inspector
    {
    }

}
