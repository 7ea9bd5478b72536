/*
 * Exception carrying only a message, signalling that the runtime was aborted.
 */
using System;

namespace Torrovio.Runtime.Core;

public class RuntimeAbortedException(string message) : Exception(message);
