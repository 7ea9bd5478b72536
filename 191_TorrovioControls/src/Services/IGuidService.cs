/*
 * Creates GUID strings, optionally in a chosen GuidFormat, compares two GUID strings, and parses
 * text into a Guid.
 */
using System;

namespace Torrovio.Controls.Services;

public interface IGuidService
{
    bool GuidEquals(string value1, string value2);

    string NewGuid();

    string NewGuid(GuidService.GuidFormat format);

    bool TryParse(string input, out Guid result);
}
