/*
 * Declares the dictionary editor's routed UI commands as shared static instances. Each one pairs a
 * display text with a command name and this owner type, so menu items, buttons and command
 * bindings that refer to the same field all trigger the same command. Only OpenDictionary and
 * SaveAsDictionary carry default key gestures. The rest have no shortcut and run only from the
 * controls bound to them.
 */
using Torrovio.Xray;
using System;
using System.Windows.Input;
namespace Torrovio.Xray.DictionaryEditor;

public static class DictionaryEditorCommands
{
    public static readonly RoutedUICommand ApplyWeightsChildren = new RoutedUICommand(
        "Apply Weights to child types",
        "ApplyWeightsChildren",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand ApplyWeightsAll = new RoutedUICommand(
        "Apply Weights to all types",
        "ApplyWeightsAll",
        typeof(DictionaryEditorCommands));

    /// <summary>
    /// Ctrl+O is attached here as the default input gesture, so the shortcut works wherever a
    /// binding for this command is in scope.
    /// </summary>
    public static readonly RoutedUICommand OpenDictionary = new RoutedUICommand(
        "Open",
        "OpenDictionary",
        typeof(DictionaryEditorCommands),
        new InputGestureCollection {new KeyGesture(Key.O, ModifierKeys.Control)});

    public static readonly RoutedUICommand ImportDictionary = new RoutedUICommand(
        "Import TAD file",
        "ImportDictionary",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand ReplaceDictionary = new RoutedUICommand(
        "Import TAD file",
        "ReplaceDictionary",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand ExportDictionary = new RoutedUICommand(
        "Export TAD file",
        "ExportDictionary",
        typeof (DictionaryEditorCommands));

    /// <summary>
    /// Ctrl+Shift+S is this command's default gesture. The command name passed here is
    /// "SaveDictionary", not the field's name.
    /// </summary>
    public static readonly RoutedUICommand SaveAsDictionary = new RoutedUICommand(
        "Save As",
        "SaveDictionary",
        typeof(DictionaryEditorCommands),
        new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift) });
        
    public static readonly RoutedUICommand NewDictionary = new RoutedUICommand(
        "New",
        "NewDictionary",
        typeof(DictionaryEditorCommands));
        
    public static readonly RoutedUICommand DeleteAttribute = new RoutedUICommand(
        "Delete Attribute",
        "DeleteAttribute",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand SyncWithMaster = new RoutedUICommand(
        "Sync with Master TAD",
        "SyncWithMaster",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand PromoteWeight = new RoutedUICommand(
        "Set Top Priority",
        "PromoteWeight",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand DemoteWeight = new RoutedUICommand(
        "Set Bottom Priority",
        "DemoteWeight",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand EnableAttribute = new RoutedUICommand(
        "Enable",
        "EnableAttribute",
        typeof(DictionaryEditorCommands));

    public static readonly RoutedUICommand ZeroWeight = new RoutedUICommand(
        "Disable",
        "ZeroWeight",
        typeof(DictionaryEditorCommands));
}
