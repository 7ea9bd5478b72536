/*
 * Event handler signature that receives the event type, the raising instance and the raw argument
 * array.
 */
using System;

namespace RaltaRix;

public delegate void GenericEventHandler(Type eventType, object instance, object[] args);
