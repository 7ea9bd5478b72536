/*
 * Holds one recording: a new Guid per instance, its analysis, user events and raw UI events, all
 * initialised so that none start null.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RASL.Design.Recording.Models;

public class Recording
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public RecordingAnalysis Analysis { get; set; } = new RecordingAnalysis();
    public List<UserEvent> UserEvents { get; set; } = new List<UserEvent>();
    public List<UIEvent> RawEvents { get; set; } = new List<UIEvent>();
}
