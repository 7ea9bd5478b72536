/*
 * Receives session events from a COM source and forwards each one to an owning AxSession. Each
 * handler with parameters packs its ref arguments into a matching event object, passes it to a
 * RaiseOn method of the parent with the parent as sender, and then copies the object's fields back
 * into the ref arguments. Because of that copy-back, the values the event object holds after
 * raising are what the COM caller sees. The two handlers without parameters raise with a plain
 * EventArgs instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Windows.Forms;
using SessionLib;

namespace AxSessionLib
{
    /// <summary>
    /// ClassInterfaceType.None stops a class interface from being generated, so COM clients reach
    /// this object only through the _DSessionEvents interface it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxSessionEventMulticaster : _DSessionEvents
    {
        /// <summary>
        /// Set once by the constructor and used by every handler as both the raise target and the
        /// sender, so the same AxSession is reported for all events.
        /// </summary>
        private AxSession parent;

        public AxSessionEventMulticaster(AxSession parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// The order is fixed: build the event object from the incoming values, raise, then read
        /// back; reading back before raising would return the original values unchanged.
        /// </summary>
        public virtual void GotDRIFTMessage(ref short message, ref short response)
        {
            _DSessionEvents_GotDRIFTMessageEvent e = new _DSessionEvents_GotDRIFTMessageEvent(message, response);
            this.parent.RaiseOnGotDRIFTMessage(this.parent, e);
            // Writing e's fields back to the ref parameters lets a changed message or response
            // reach the COM caller.
            message = e.message;
            response = e.response;
        }

        public virtual void GotData(ref short ack, ref int extraInfo)
        {
            _DSessionEvents_GotDataEvent e = new _DSessionEvents_GotDataEvent(ack, extraInfo);
            this.parent.RaiseOnGotData(this.parent, e);
            // For example, if ack arrives as 1 and e.ack is 0 after the raise, the caller gets ack
            // 0; if e is untouched, it gets 1 back.
            ack = e.ack;
            extraInfo = e.extraInfo;
        }

        public virtual void GotDRIFTError(ref int errorID, ref string errorMsg)
        {
            _DSessionEvents_GotDRIFTErrorEvent e = new _DSessionEvents_GotDRIFTErrorEvent(errorID, errorMsg);
            this.parent.RaiseOnGotDRIFTError(this.parent, e);
            errorID = e.errorID;
            errorMsg = e.errorMsg;
        }

        public virtual void GotTrapKey(ref int trapKey, ref short keyboard, ref short trapKeyMasked)
        {
            // All three values travel together; keyboard and trapKeyMasked are read back as well
            // as trapKey.
            _DSessionEvents_GotTrapKeyEvent e = new _DSessionEvents_GotTrapKeyEvent(trapKey, keyboard, trapKeyMasked);
            this.parent.RaiseOnGotTrapKey(this.parent, e);
            trapKey = e.trapKey;
            keyboard = e.keyboard;
            trapKeyMasked = e.trapKeyMasked;
        }

        public virtual void GotTrapFunction(ref int trapFunction, ref short keyboard, ref short trapKeyMasked)
        {
            _DSessionEvents_GotTrapFunctionEvent e = new _DSessionEvents_GotTrapFunctionEvent(trapFunction, keyboard, trapKeyMasked);
            this.parent.RaiseOnGotTrapFunction(this.parent, e);
            trapFunction = e.trapFunction;
            keyboard = e.keyboard;
            trapKeyMasked = e.trapKeyMasked;
        }

        public virtual void GotResponse(ref short rType, ref short blkNmbr, ref int responseTime, ref short blkSize)
        {
            // The four response values are copied back one field at a time, in the same order they
            // were passed in.
            _DSessionEvents_GotResponseEvent e = new _DSessionEvents_GotResponseEvent(rType, blkNmbr, responseTime, blkSize);
            this.parent.RaiseOnGotResponse(this.parent, e);
            rType = e.rType;
            blkNmbr = e.blkNmbr;
            responseTime = e.responseTime;
            blkSize = e.blkSize;
        }

        public virtual void FileTransferCmdDone(ref int fTPCommand, ref string fTPResult)
        {
            _DSessionEvents_FileTransferCmdDoneEvent e = new _DSessionEvents_FileTransferCmdDoneEvent(fTPCommand, fTPResult);
            this.parent.RaiseOnFileTransferCmdDone(this.parent, e);
            fTPCommand = e.fTPCommand;
            fTPResult = e.fTPResult;
        }

        public virtual void FileTransferExeDone()
        {
            // This event has no arguments, so a plain EventArgs is raised and nothing is copied
            // back.
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnFileTransferExeDone(this.parent, e);
        }

        public virtual void FileTransferEnd(ref string fileName, ref short result)
        {
            // Both the file name and the result are ref values, so a string reassigned on e
            // replaces the caller's string.
            _DSessionEvents_FileTransferEndEvent e = new _DSessionEvents_FileTransferEndEvent(fileName, result);
            this.parent.RaiseOnFileTransferEnd(this.parent, e);
            fileName = e.fileName;
            result = e.result;
        }

        public virtual void FileTransferError(ref string errMessage)
        {
            _DSessionEvents_FileTransferErrorEvent e = new _DSessionEvents_FileTransferErrorEvent(errMessage);
            this.parent.RaiseOnFileTransferError(this.parent, e);
            errMessage = e.errMessage;
        }

        public virtual void FileTransferProcessed(ref int bytesProcessed)
        {
            _DSessionEvents_FileTransferProcessedEvent e = new _DSessionEvents_FileTransferProcessedEvent(bytesProcessed);
            this.parent.RaiseOnFileTransferProcessed(this.parent, e);
            bytesProcessed = e.bytesProcessed;
        }

        public virtual void FileTransferRetries(ref short retries)
        {
            _DSessionEvents_FileTransferRetriesEvent e = new _DSessionEvents_FileTransferRetriesEvent(retries);
            this.parent.RaiseOnFileTransferRetries(this.parent, e);
            retries = e.retries;
        }

        public virtual void FileTransferStart(ref string fileName, ref int fileSize)
        {
            // The name and size are read back after the raise, just as in the other transfer
            // events.
            _DSessionEvents_FileTransferStartEvent e = new _DSessionEvents_FileTransferStartEvent(fileName, fileSize);
            this.parent.RaiseOnFileTransferStart(this.parent, e);
            fileName = e.fileName;
            fileSize = e.fileSize;
        }

        public virtual void FileTransferUnload()
        {
            // As with FileTransferExeDone, there are no arguments, so the raise only signals that
            // the event happened.
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnFileTransferUnload(this.parent, e);
        }
    }
}
