/*
 * A modal wizard that builds a type attribute dictionary (TAD). The user picks whether to start
 * fresh or import existing TAD files, then loads one or more DLLs. For each DLL the user checks a
 * single base type in a tree of that assembly's types, and a TAD is generated from it. Finish
 * layers the per-DLL TADs in list order, keeps a copy taken before any imports, then adds and
 * layers each selected existing TAD. CreateTad shows the dialog and hands back the combined TAD,
 * that copy and the raw import TADs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Torrovio.Xray;
using RaltaRix;
using RaltaRix.Diagnostics;
using Torrovio.Xray.DataLoaders;
using RaltaRix.Services;
namespace Torrovio.Xray.DictionaryEditor;

/// <summary>
/// Interaction logic for TadCreationWizard.xaml
/// </summary>
public partial class TadCreationWizard
{
    /// <summary>
    /// One row of the existing-TAD list. On Finish, rows with IsSelected set become imports.
    /// </summary>
    private class TadItem
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }

        public TadItem(string filePath)
        {
            FilePath = filePath;
            Name = Path.GetFileName(FilePath);
        }
    }

    /// <summary>
    /// One generated TAD per DLL and chosen base type, shown in lvDllFiles and layered on Finish.
    /// </summary>
    private class DllFileItem
    {
        public string FilePath { get; set; }
        public string BaseTypeString { get; set; }
        public TypeAttributeDictionary Tad { get; set; }
    }

    private bool mCanceled;
    /// <summary>
    /// Reset on Next and rebuilt from scratch on Finish, so only the last Finish pass counts.
    /// </summary>
    private TypeAttributeDictionary mOutputTad = new TypeAttributeDictionary();
    private TypeAttributeDictionary mOutputTadWithoutImports;
    private TypeAttributeDictionary[] mRawImports;

    /// <summary>
    /// Keyed by type full name, so each type gets at most one tree item and recursive base-type
    /// lookups reuse existing items. Cleared whenever a new assembly is loaded.
    /// </summary>
    private Dictionary<string, DllTypeTreeItem> treeItems = new Dictionary<string, DllTypeTreeItem>();

    private OpenFileDialog mOpenFileDialog;
    private Assembly mCurrentAssembly;

    /// <summary>
    /// Tracks the single checked type so that checking another one can uncheck it.
    /// </summary>
    private DllTypeTreeItem mLastCheckedItem;
    
    private IProjectXrayContentBridgeService mProjectXrayContentBridgeService;

    private TadCreationWizard(IProjectXrayContentBridgeService projectXrayContentBridgeService)
    {
        InitializeComponent();
        mProjectXrayContentBridgeService = projectXrayContentBridgeService;

        mOpenFileDialog = new OpenFileDialog()
        {
            Filter = "dll files (*.dll)|*.dll"
        };

        var tadFiles = TypeAttributeDictionary.GetDefaultTadFiles();
        foreach (var tadFile in tadFiles)
        {
            lvExistingTadFiles.Items.Add(new TadItem(tadFile));
        }
    }

    public static bool CreateTad(Window owner, out TypeAttributeDictionary outputTad, out TypeAttributeDictionary originalWithoutImports, out TypeAttributeDictionary[] rawImports, IProjectXrayContentBridgeService projectXrayContentBridgeService)
    {
        var wizard = new TadCreationWizard(projectXrayContentBridgeService)
        {
            Owner = owner,
        };
        wizard.ShowDialog();

        // These outputs are copied even after Cancel, when they may be null or only partly built.
        outputTad = wizard.mOutputTad;
        originalWithoutImports = wizard.mOutputTadWithoutImports;
        rawImports = wizard.mRawImports;

        // Only Finish sets the raw imports, so closing the window any other way returns false.
        return !wizard.mCanceled && wizard.mRawImports != null;
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        DragMove();
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        mCanceled = true;
        Close();
    }

    private void BtnNext_Click(object sender, RoutedEventArgs e)
    {
        // Starting the file step clears any TAD left over from an earlier pass.
        mOutputTad = new TypeAttributeDictionary();
        tabSelectFile.IsSelected = true;
    }

    private void BtnBack_Click(object sender, RoutedEventArgs e)
    {
        tabSelectTad.IsSelected = true;
    }

    private void BtnFinish_Click(object sender, RoutedEventArgs e)
    {
        // Each DLL's TAD is layered onto the accumulated result in list order, and the returned
        // dictionary replaces it.
        foreach (DllFileItem dllFileWizardItem in lvDllFiles.Items)
        {
            mOutputTad = dllFileWizardItem.Tad.ApplyLayer(mOutputTad);
        }

        // Copied before AddImport runs, so this snapshot holds the DLL layers without import
        // entries.
        mOutputTadWithoutImports = new TypeAttributeDictionary(mOutputTad);

        if (rbCreateFromExisting.IsChecked.GetValueOrDefault())
        {
            List<string> importFilePaths = new List<string>();

            foreach (TadItem tadItem in lvExistingTadFiles.Items)
            {
                if (tadItem.IsSelected)
                {
                    mOutputTad.AddImport(tadItem.FilePath);
                    importFilePaths.Add(tadItem.FilePath);
                }
            }

            // load the tad files
            List<TypeAttributeDictionary> loadedTads = new List<TypeAttributeDictionary>();
            foreach (var importFilePath in importFilePaths)
            {
                // ApplyLayer's result replaces mOutputTad, so the Import value saved here is
                // written back afterwards, keeping the import list gathered above.
                string backupImports = mOutputTad.Import;

                FileDataLoader<TypeAttributeDictionary> loaderSubTad = new FileDataLoader<TypeAttributeDictionary>(mProjectXrayContentBridgeService);

                // Extract the modified copy of the TAD without the import, and the original TAD for info.

                TypeAttributeDictionary tad = TypeAttributeDictionary.LoadTadWithOriginalArtifacts(mProjectXrayContentBridgeService, loaderSubTad, importFilePath, out var withoutImports, out var expandedImportsRaw);
                // Each import contributes its own form without imports, followed by any expanded
                // imports it carried.
                loadedTads.Add(withoutImports);
                if (expandedImportsRaw.Length > 0)
                {
                    loadedTads.AddRange(expandedImportsRaw);
                }

                mOutputTad = mOutputTad.ApplyLayer(tad);
                mOutputTad.Import = backupImports;
            }

            // Setting mRawImports, even to an empty array, is what marks the wizard as finished
            // for CreateTad.
            mRawImports = loadedTads.ToArray();
        }
        else
        {
            mRawImports = Array.Empty<TypeAttributeDictionary>();
        }

        Close();
    }

    private void RbCreateNew_Checked(object sender, RoutedEventArgs e)
    {
        // Guards against the list not yet being assigned, for example when a Checked event is
        // raised during InitializeComponent.
        if (lvExistingTadFiles == null)
        {
            return;
        }

        lvExistingTadFiles.IsEnabled = false;
    }

    private void RbCreateFromExisting_Checked(object sender, RoutedEventArgs e)
    {
        if (lvExistingTadFiles == null)
        {
            return;
        }

        lvExistingTadFiles.IsEnabled = true;
    }

    private void BtnAddFile_Click(object sender, RoutedEventArgs e)
    {
        // A text box holding an existing file path skips the dialog. An empty value opens the
        // dialog at the application path, and a missing directory is reported and stops.
        string initialPath = txtInitialPath.Text;
        if (File.Exists(initialPath))
        {
            AddFile(initialPath);
            return;
        }

        if (string.IsNullOrWhiteSpace(initialPath))
        {
            initialPath = EnvironmentProperties.ApplicationPath;
        }
        else if (!Directory.Exists(initialPath))
        {
            MessageBox.Show("Directory does not exist: " + initialPath + ".");
            return;
        }

        mOpenFileDialog.InitialDirectory = initialPath;
        // ShowDialog returns a nullable bool; only an explicit false stops here.
        if (mOpenFileDialog.ShowDialog() == false)
        {
            return;
        }

        AddFile(mOpenFileDialog.FileName);
    }

    private bool IsValidType(Type type)
    {
        // The pattern [^!-~] matches any character outside '!'..'~', so a name containing a space
        // or a non-ASCII letter is rejected, while "My.Type+Inner" passes.
        return !type.IsInterface && !type.IsEnum && type.FullName != null && !System.Text.RegularExpressions.Regex.IsMatch(type.FullName, "[^!-~]");
    }

    private void AddFile(string filePath)
    {
        Assembly assembly;
        try
        {
            assembly = Assembly.LoadFile(filePath);
        }
        catch (Exception ex)
        {
            Diagnostic.TraceError("Failed to open: " + filePath + ".");
            Diagnostic.PublishException(ex);
            MessageBox.Show("Failed to open: " + filePath + ".");
            return;
        }

        // Kept for BtnAdd, which generates the TAD from this assembly.
        mCurrentAssembly = assembly;

        // Each loaded DLL replaces the tree and the checked selection.
        treeItems.Clear();
        tvControlTypes.Items.Clear();
        mLastCheckedItem = null;

        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            Diagnostic.TraceError("Some types could not be loaded from: " + filePath + ".");
            Diagnostic.PublishException(ex);
            // The partial array holds null entries for types that failed to load. AddType skips
            // them through its null check.
            types = ex.Types;
        }
        // Dispatcher processing is suspended while the whole tree is filled.
        using (tvControlTypes.Dispatcher.DisableProcessing())
        {
            foreach (var type in types)
            {
                AddType(type, assembly);
            }
        }

        tabSelectType.IsSelected = true;
    }

    /// <summary>
    /// Builds the tree recursively. A type's base is added first, and the type is nested under it
    /// when the base is in the same assembly and passes IsValidType; otherwise it becomes a root.
    /// For example, with A : B : object all in one assembly except object, AddType(A) adds B as a
    /// root, because object is from another assembly, and puts A under B. Returns null for skipped
    /// types.
    /// </summary>
    private DllTypeTreeItem AddType(Type type, Assembly assembly)
    {
        if (string.IsNullOrWhiteSpace(type?.FullName) || !IsValidType(type))
        {
            // ignore types which have a character outside printable ASCII in the name
            return null;
        }

        // A type already reached through a derived type's recursion is returned as is and not
        // added again.
        if (treeItems.ContainsKey(type.FullName))
        {
            return treeItems[type.FullName];
        }

        DllTypeTreeItem typeTreeItem = new DllTypeTreeItem(type);
        typeTreeItem.Checked += TypeTreeItem_Checked;
        typeTreeItem.Unchecked += Item_Unchecked;
        treeItems.Add(type.FullName, typeTreeItem);

        var baseType = type.BaseType;
        // Bases from other assemblies or with rejected names end the chain, so the type becomes a
        // root.
        if (baseType == null || baseType.Assembly != assembly || !IsValidType(baseType))
        {
            tvControlTypes.Items.Add(typeTreeItem);
        }
        else
        {
            var parentTreeItem = AddType(baseType, assembly);

            // tree items may be ignored entirely
            if (parentTreeItem == null)
            {
                tvControlTypes.Items.Add(typeTreeItem);
                return typeTreeItem;
            }

            parentTreeItem.Items.Add(typeTreeItem);
        }

        return typeTreeItem;
    }

    private void Item_Unchecked(object sender, RoutedEventArgs e)
    {
        mLastCheckedItem = null;
    }

    private void TypeTreeItem_Checked(object sender, RoutedEventArgs e)
    {
        // The sender is the checkbox, whose Tag was set to its DllTypeTreeItem.
        if ((sender as FrameworkElement)?.Tag is not DllTypeTreeItem item)
        {
            return;
        }

        if (mLastCheckedItem != null)
        {
            // Unchecking the previous item raises Item_Unchecked, which clears mLastCheckedItem.
            // The new item must therefore be assigned afterwards, or it would be wiped.
            mLastCheckedItem.IsChecked = false;
        }

        mLastCheckedItem = item;
    }

    private void BtnAddTypeBack_Click(object sender, RoutedEventArgs e)
    {
        tabSelectFile.IsSelected = true;
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        // With nothing checked, baseType is null and is passed to CreateTad as such.
        var baseType = mLastCheckedItem?.DllType;
        var tad = BasicTypeAttributeDictionaryGenerator.CreateTad(mProjectXrayContentBridgeService, mCurrentAssembly, baseType);

        var item = new DllFileItem()
        {
            FilePath = mOpenFileDialog.FileName,
            BaseTypeString = "Base - " + baseType?.FullName,
            Tad = tad
        };

        lvDllFiles.Items.Add(item);
        tabSelectFile.IsSelected = true;
    }
}
