/*
 * Builds and parses WinHLLAPI data buffers in the compact layout, where the session ID is a single
 * character and each session entry returned by a query is 12 characters. The class holds only the
 * session ID char from its constructor and writes it first in every request; each BuildArgs method
 * hands back its buffer and returns its length as a short. Every offset differs from
 * HllapiDataParserEnhanced, which implements the same interface for the wider layout.
 */
using System;
using System.Text;

namespace RaltaRix.Adapters.Text.Host.WinHllapi.HllapiDataParsers;

public class HllapiDataParserStandard : IHllapiDataParser
{
    private const short SESSION_ID_LENGTH = 1;
    private const int SESSION_BLOCK_LENGTH = 12;
    private const int SYSTEM_ANSI_CODE_PAGE = 0;
    
    private readonly char mSessionId;
    private readonly string mSessionIdData;

    public HllapiDataParserStandard(char sessionId)
    {
        mSessionId = sessionId;
        mSessionIdData = new string(new[] { mSessionId });
    }

    public short SessionIdLength => SESSION_ID_LENGTH;

    public string SessionIdData => mSessionIdData;

    public nint GetHwndFromData(byte[] data)
    {
        // The handle is four bytes at offset 16, four bytes earlier than in the enhanced layout.
        return new IntPtr(BitConverter.ToInt32(data, 16));
    }

    public bool ParseGetKeyString(string getKeyDataString, out char optionCode, out string keyString)
    {
        var success = false;
        optionCode = '\0';
        keyString = string.Empty;
        
        // Needs at least three chars: the ID, the option code at index 1 and a non-empty key
        // string; unlike the enhanced parser, keyString is empty when parsing fails.
        if (getKeyDataString != null && getKeyDataString.Length > 2)
        {
            success = true;
            optionCode = getKeyDataString[1];
            keyString = getKeyDataString.Substring(2);
        }

        return success;
    }

    public short BuildArgsQueryWindowStatusExt(out byte[] data)
    {
        data = new byte[20];
        data[0] = (byte)mSessionId;
        data[1] = WinHllapi.Constants.WindowStatus.WHLL_WINDOWSTATUS_EXTQUERY;

        return (short)data.Length;
    }

    public short BuildArgsAsyncHostNotification(bool startWithAsyncProtocol, out string data)
    {
        // Seven chars: ID at 0, 'P' at 1 and, only for the asynchronous variant, 'A' at 6; every
        // other slot stays NUL.
        var chars = new char[7];
        chars[0] = mSessionId;
        if (startWithAsyncProtocol)
        {
            chars[1] = 'P';
            chars[6] = 'A';
        }
        else
        {
            chars[1] = 'P';
        }

        data = new string(chars);

        return (short)data.Length;
    }

    public short BuildArgsStartKeystrokeIntercept(out string data)
    {
        var chars = new char[7];
        chars[0] = mSessionId;
        chars[1] = 'L';
        
        data = new string(chars);

        return (short)data.Length;
    }

    public short BuildArgsGetKey(out StringBuilder data)
    {
        data = new StringBuilder(new string('\0', 8));
        data[0] = mSessionId;
        
        return (short)data.Length;
    }

    public short BuildArgsStartCloseIntercept(out string data)
    {
        var chars = new char[6];
        chars[0] = mSessionId;

        data = new string(chars);

        return (short)data.Length;
    }

    public short BuildArgsQuerySessionStatus(out byte[] data)
    {
        data = new byte[18];
        data[0] = (byte)mSessionId;

        return (short)data.Length;
    }

    public void GetScreenDefinitionFromData(byte[] data, out short rows, out short columns)
    {
        // Rows and columns are 16-bit values at offsets 11 and 13, so the array needs at least 15
        // bytes; the 18-byte status buffer built above is long enough.
        rows = BitConverter.ToInt16(data, 11);
        columns = BitConverter.ToInt16(data, 13);
    }

    public short BuildArgsQuerySessions(out StringBuilder data)
    {
        // 312 NUL chars hold 26 blocks of 12, the same session count as the enhanced layout's 416.
        data = new StringBuilder(new string('\0', 312));
        
        return (short)data.Length;
    }

    public void ParseQuerySessionInfo(string data, short length, out QuerySessionInfo[] sessionInfos)
    {
        if (data.Trim().Length == 0 || data.Length % 12 != 0)
        {
            sessionInfos = Array.Empty<QuerySessionInfo>();
            return;
        }

        var querySessionInfoList = new System.Collections.Generic.List<QuerySessionInfo>();
        var ansiBytes = System.Text.Encoding.GetEncoding(SYSTEM_ANSI_CODE_PAGE).GetBytes(data);

        // Each 12-char block is the ID at 0, an eight-char name at 1, the connection type at 9 and
        // a 16-bit size from the ANSI bytes at 10, e.g. the second block starts at 12 and its size
        // comes from bytes 22 and 23.
        for (var sessionNumber = 0; sessionNumber < length; sessionNumber++)
        {
            var startIndex = sessionNumber * SESSION_BLOCK_LENGTH;
            if (startIndex + SESSION_BLOCK_LENGTH > data.Length)
                break;

            var rawSessionId = data.Substring(startIndex, 1).Trim();
            if (rawSessionId == string.Empty)
                continue;

            QuerySessionInfo sessionInfo = default;
            sessionInfo.SessionId = rawSessionId[0];
            sessionInfo.LongName = data.Substring(startIndex + 1, 8);
            sessionInfo.ConnectionType = data.Substring(startIndex + 9, 1);
            sessionInfo.PsSize = BitConverter.ToInt16(ansiBytes, startIndex + 10);
            
            querySessionInfoList.Add(sessionInfo);   
        }

        sessionInfos = querySessionInfoList.ToArray();
    }
}
