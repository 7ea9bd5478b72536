/*
 * Handler signature for events that carry a FileNameEventArgs.
 */
namespace RaltaRix.ComponentModel;

public delegate void FileNameEventHandler(object sender, FileNameEventArgs e);
