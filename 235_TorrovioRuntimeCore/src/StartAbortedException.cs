/*
 * Exception carrying only a message, signalling that a start was aborted.
 */
using System;

namespace Torrovio.Runtime.Core;

public class StartAbortedException(string message) : Exception(message);
