/*
 * Numbers the kinds of IPC translator messages, and declares what an event-raising message
 * carries: id, uri, event name and arguments.
 */
namespace Torrovio.Remoting.InvokeStructs;

public enum IPCTranslatorMessageId : uint
{
    None                = 0,
    ControlCreated      = 10,
    ControlReparented   = 15,
    ControlChanged      = 16,
    ControlDeleted      = 20,
    RaiseEvent          = 30,
    RaiseEventDynamic   = 31,
    ControlReplaced     = 40,
    WindowControlCreated= 50,
    ChildrenDestroyed   = 60
}

public interface IRaiseEvent
{
     uint Id { get; }
     IpcUri Uri { get; }
     /// <summary>
     /// Unlike the identifying members, this has a setter, so the arguments can be replaced after
     /// the message is created.
     /// </summary>
     object[] InArgs { get; set; }
     string EventName { get; }
     ConvertArgsType ConvertArgsType { get; set; }
}
