using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using RaltaRix.Services;
using Torrovio.Xray.DataLoaders;

namespace Torrovio.Xray.DictionaryEditor;

/// <summary>
/// The editor's main window that App opens (written here: nothing in the tree holds it). It opens a
/// dictionary file through the content bridge, saves it under a new name, and in developer mode
/// creates a new one with the TadCreationWizard, through the DictionaryEditorCommands.
/// </summary>
public class TadEditorWindowV3 : Window
{
    private readonly bool mDevMode;
    private readonly string? mTitlePrefix;
    private readonly IProjectXrayContentBridgeService mBridgeService;
    private readonly TextBlock mStatus = new TextBlock { Margin = new Thickness(8) };
    private TypeAttributeDictionary? mTad;

    public TadEditorWindowV3(bool devMode, string? filePath, string? titlePrefix, IProjectXrayContentBridgeService bridgeService)
    {
        mDevMode = devMode;
        mTitlePrefix = titlePrefix;
        mBridgeService = bridgeService;
        Width = 800;
        Height = 600;
        Content = mStatus;

        CommandBindings.Add(new CommandBinding(DictionaryEditorCommands.OpenDictionary, (s, e) => OpenWithDialog()));
        CommandBindings.Add(new CommandBinding(DictionaryEditorCommands.SaveAsDictionary, (s, e) => SaveWithDialog(), (s, e) => e.CanExecute = mTad != null));
        CommandBindings.Add(new CommandBinding(DictionaryEditorCommands.NewDictionary, (s, e) => CreateNew(), (s, e) => e.CanExecute = mDevMode));
        foreach (RoutedUICommand command in new[] { DictionaryEditorCommands.OpenDictionary, DictionaryEditorCommands.SaveAsDictionary })
        {
            foreach (InputGesture gesture in command.InputGestures)
            {
                InputBindings.Add(new InputBinding(command, gesture));
            }
        }

        SetFile(null);
        if (filePath != null)
        {
            Open(filePath);
        }
    }

    /// <summary>
    /// Loads the dictionary and everything it imports.
    /// </summary>
    public void Open(string filePath)
    {
        var loader = new FileDataLoader<TypeAttributeDictionary>(mBridgeService);
        mTad = TypeAttributeDictionary.LoadTadWithOriginalArtifacts(mBridgeService, loader, filePath, out _, out _);
        SetFile(filePath);
    }

    /// <summary>
    /// Writes the dictionary as it stands (plain JSON, or compressed for a .gz name).
    /// </summary>
    public void SaveAs(string filePath)
    {
        new FileDataLoader<TypeAttributeDictionary>(mBridgeService).SaveData(mTad!, filePath);
        SetFile(filePath);
    }

    private void SetFile(string? filePath)
    {
        Title = (mTitlePrefix == null ? "" : mTitlePrefix + " - ") + "Dictionary Editor" + (filePath == null ? "" : " - " + filePath);
        mStatus.Text = filePath ?? "";
    }

    private string Filter => "TAD files (*." + TypeAttributeDictionary.FileExtension + ")|*." + TypeAttributeDictionary.FileExtension + "|All files (*.*)|*.*";

    private void OpenWithDialog()
    {
        var dialog = new OpenFileDialog { Filter = Filter };
        if (dialog.ShowDialog(this) == true)
        {
            Open(dialog.FileName);
        }
    }

    private void SaveWithDialog()
    {
        var dialog = new SaveFileDialog { Filter = Filter };
        if (dialog.ShowDialog(this) == true)
        {
            SaveAs(dialog.FileName);
        }
    }

    private void CreateNew()
    {
        if (TadCreationWizard.CreateTad(this, out var tad, out _, out _, mBridgeService) && tad != null)
        {
            mTad = tad;
            SetFile(null);
        }
    }
}
