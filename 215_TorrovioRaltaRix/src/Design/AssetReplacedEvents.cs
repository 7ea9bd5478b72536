/*
 * Defines the handler signature and event data that report a replaced asset by its path.
 */
using System;

namespace Torrovio.RaltaRix.Design;

public delegate void AssetReplacedEventHandler(object sender,
                                               AssetReplacedEventArgs e);

public class AssetReplacedEventArgs : EventArgs
{
    public AssetReplacedEventArgs(string path)
    {
        // Blank or whitespace-only paths also throw ArgumentNullException, not only null.
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentNullException(nameof(path));
        }
        Path = path;
    }

    public string Path { get; }
}
