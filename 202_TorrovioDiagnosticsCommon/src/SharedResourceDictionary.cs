using System.Windows;

namespace Torrovio.Diagnostics.Common;

/// <summary>
/// A resource dictionary loaded once for each source: the views that merge the same source share one instance.
/// </summary>
public class SharedResourceDictionary : ResourceDictionary
{
    private static readonly Dictionary<Uri, ResourceDictionary> sSharedDictionaries = new Dictionary<Uri, ResourceDictionary>();

    private Uri mSource;

    public new Uri Source
    {
        get => mSource;
        set
        {
            mSource = value;
            if (sSharedDictionaries.TryGetValue(value, out ResourceDictionary dictionary))
            {
                MergedDictionaries.Add(dictionary);
                return;
            }

            base.Source = value;
            sSharedDictionaries.Add(value, this);
        }
    }
}
