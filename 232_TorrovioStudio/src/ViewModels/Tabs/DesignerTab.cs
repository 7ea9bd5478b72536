/*
 * Tab view model whose header falls back to the file name until UpdateHeader sets one; header and
 * IsModified changes notify bindings.
 */
using System.IO;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared;
using Torrovio.Studio.ViewModels;

namespace Torrovio.Studio.ViewModels.Tabs;

public class DesignerTab( string fileName, bool isReadOnly) : BaseTab(fileName, isReadOnly)
{
    protected string? mHeader;
    bool mIsModified;

    /// <summary>
    /// Example: FileName "Main.xaml" with no header gives "Main"; an empty header also falls back.
    /// </summary>
    public override string Header => string.IsNullOrEmpty(mHeader) ? Path.GetFileNameWithoutExtension(FileName) : mHeader;

    public override bool IsModified
    {
        get => mIsModified;
        set
        {
            mIsModified = value;
            RaisePropertyChanged(nameof(IsModified));
        }
    }

    public override void UpdateHeader(string header)
    {
        mHeader = header;
        RaisePropertyChanged(nameof(Header));
    }
}
