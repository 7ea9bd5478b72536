/*
 * Builds fixed-size argument buffers for WinHLLAPI calls and reads fields from their results in
 * the layout where the session ID fills a four-character field and each session entry from a query
 * is 16 characters. It keeps only the session ID char given at construction and writes it at the
 * start of every request buffer; each BuildArgs method hands back its buffer and returns that
 * buffer's length as a short. HllapiDataParserStandard implements the same interface with a
 * one-character ID and shorter offsets.
 */
using System;
using System.Text;

namespace RaltaRix.Adapters.Text.Host.WinHllapi.HllapiDataParsers;

public class HllapiDataParserEnhanced : IHllapiDataParser
{
    private const short SESSION_ID_LENGTH = 4;
    private const int SESSION_BLOCK_LENGTH = 16;
    private const int SYSTEM_ANSI_CODE_PAGE = 0;

    private readonly char mSessionId;
    private readonly string mSessionIdData;

    public HllapiDataParserEnhanced(char sessionId)
    {
        mSessionId = sessionId;
        // The ID is padded with three NUL chars, so 'A' is stored as A followed by three NULs.
        var sessionIdChars = new char[SESSION_ID_LENGTH];
        sessionIdChars[0] = mSessionId;
        mSessionIdData = new string(sessionIdChars);
    }

    public short SessionIdLength => SESSION_ID_LENGTH;

    public string SessionIdData => mSessionIdData;

    public nint GetHwndFromData(byte[] data)
    {
        // Reads four bytes at offset 20 in machine byte order; the array must hold at least 24
        // bytes or BitConverter throws.
        return new IntPtr(BitConverter.ToInt32(data, 20));
    }

    public bool ParseGetKeyString(string getKeyDataString, out char optionCode, out string keyString)
    {
        var success = false;
        optionCode = '\0';
        keyString = getKeyDataString;

        // Needs at least six chars: the four-char ID field, the option code at index 4 and a
        // non-empty key string after it; on failure keyString keeps the input unchanged.
        if (getKeyDataString != null && getKeyDataString.Length > 5)
        {
            success = true;
            optionCode = getKeyDataString[4];
            keyString = getKeyDataString.Substring(5);
        }

        return success;
    }

    public short BuildArgsQueryWindowStatusExt(out byte[] data)
    {
        data = new byte[28];
        data[0] = (byte)mSessionId;
        data[4] = WinHllapi.Constants.WindowStatus.WHLL_WINDOWSTATUS_EXTQUERY;

        return (short)data.Length;
    }

    public short BuildArgsAsyncHostNotification(bool startWithAsyncProtocol, out string data)
    {
        var chars = new char[16];
        chars[0] = mSessionId;
        if (startWithAsyncProtocol)
        {
            chars[4] = 'P';
            chars[12] = 'A';
        }
        else
        {
            chars[4] = 'P';
        }

        data = new string(chars);

        return (short)data.Length;
    }

    public short BuildArgsStartKeystrokeIntercept(out string data)
    {
        var chars = new char[16];
        chars[0] = mSessionId;
        chars[4] = 'L';

        data = new string(chars);

        return (short)data.Length;
    }

    public short BuildArgsGetKey(out StringBuilder data)
    {
        data = new StringBuilder(new string('\0', 12));
        data[0] = mSessionId;

        return (short)data.Length;
    }

    public short BuildArgsStartCloseIntercept(out string data)
    {
        var chars = new char[12];
        chars[0] = mSessionId;

        data = new string(chars);

        return (short)data.Length;
    }

    public short BuildArgsQuerySessionStatus(out byte[] data)
    {
        data = new byte[20];
        data[0] = (byte)mSessionId;

        return (short)data.Length;
    }

    public void GetScreenDefinitionFromData(byte[] data, out short rows, out short columns)
    {
        rows = BitConverter.ToInt16(data, 14);
        columns = BitConverter.ToInt16(data, 16);
    }

    public short BuildArgsQuerySessions(out StringBuilder data)
    {
        // 416 NUL chars leave room for 26 session blocks of 16.
        data = new StringBuilder(new string('\0', 416));

        return (short)data.Length;
    }

    public void ParseQuerySessionInfo(string data, short length, out QuerySessionInfo[] sessionInfos)
    {
        // Input is not partly parsed: e.g. 40 chars, which is not a multiple of 16, returns an
        // empty array rather than two blocks.
        if (data.Trim().Length == 0 || data.Length % 16 != 0)
        {
            sessionInfos = Array.Empty<QuerySessionInfo>();
            return;
        }

        var querySessionInfoList = new System.Collections.Generic.List<QuerySessionInfo>();
        // Bytes are indexed at the same offsets as chars, which lines up only while each char
        // encodes to exactly one byte.
        var ansiBytes = System.Text.Encoding.GetEncoding(SYSTEM_ANSI_CODE_PAGE).GetBytes(data);

        // Reads at most length blocks and stops at the first one that would run past the data;
        // blocks with a blank ID are skipped, e.g. length 3 over 32 chars reads the blocks at 0
        // and 16 only.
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
            sessionInfo.LongName = data.Substring(startIndex + 4, 8);
            sessionInfo.ConnectionType = data.Substring(startIndex + 12, 1);
            sessionInfo.PsSize = BitConverter.ToInt16(ansiBytes, startIndex + 14);
            
            querySessionInfoList.Add(sessionInfo);   
        }

        sessionInfos = querySessionInfoList.ToArray();
    }
}
