/*
 * Shows a modal dialog that compares one ghost's attributes with those of its sibling ghosts and
 * lets the user merge pairs of them. Merges are not applied right away: each one is recorded in an
 * XrayChangeSet, and the editable TypeAttributeDictionary is updated in memory. Both are only
 * written out when Finish is pressed. While the dialog is open, target create and destroy events
 * from the application remove siblings from the list or close the dialog. The form unsubscribes
 * from those events when it closes.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;
using Newtonsoft.Json;
using Torrovio.Remoting;
using Torrovio.Xray.DataLoaders;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.Xray.Design.AdapterDesignerTab {
  /// <summary>
  /// Interaction logic for CompareControlsForm.xaml
  /// </summary>
  public partial class CompareControlsForm : Window {
    private XrayMaster mXrayMaster;
    private CompareGhostViewModel mCompareGhost;
    private ITargetDesignerContainer mTargetDesignerContainer;
    private ObservableCollection<CompareGhostViewModel> mSiblings;
    /// <summary>
    /// The editable dictionary without imports; merges write to it and Finish saves it, while mTad
    /// (with imports) is only read.
    /// </summary>
    private TypeAttributeDictionary mTadWithoutImports;
    private TypeAttributeDictionary mTad;
    private IXrayApplication mXrayApplication;
    /// <summary>
    /// Collects removals across every merge done in this dialog; nothing is sent to the application
    /// before Finish.
    /// </summary>
    private XrayChangeSet mChangeSet;
    /// <summary>
    /// Remembered so that clicking the same header again flips the sort direction.
    /// </summary>
    private GridViewColumn mLastSortedColumn;
    /// <summary>
    /// Captured when a context menu opens and invoked by the Highlight menu item; stays null until
    /// a menu has opened on a live target.
    /// </summary>
    private DesignerVerb mSelectedControlHighlightVerb;
    private CompareGhostViewModel mRightClickedControl;
    private IProjectXrayContentBridgeService mProjectXrayContentBridgeService;

    /// <summary>
    /// Raised with the display name whenever a sibling or the compared ghost stops being a
    /// candidate.
    /// </summary>
    public event EventHandler<CompareOptionRemovedArgs> CompareOptionRemoved;

    /// <summary>
    /// InitializeComponent must run before SetCompareGhost and SortRows, because both touch named
    /// columns and list views created by it.
    /// </summary>
    private CompareControlsForm(CompareGhostViewModel compareGhost, List<CompareGhostViewModel> siblings, XrayMaster xrayMaster, IAdapter adapter, IXrayApplication xrayApplication) {
      mXrayMaster = xrayMaster;
      mXrayApplication = xrayApplication;
      mTargetDesignerContainer = adapter.Site.GetService<ITargetDesignerContainer>(true);
      mChangeSet = new XrayChangeSet();
      mProjectXrayContentBridgeService = adapter.Site.GetService<IProjectXrayContentBridgeService>(true);
      FileDataLoader<TypeAttributeDictionary> dataLoader = new FileDataLoader<TypeAttributeDictionary>(mProjectXrayContentBridgeService);
      mTad = TypeAttributeDictionary.LoadTadWithOriginalArtifacts(mProjectXrayContentBridgeService, dataLoader, xrayMaster.TypeAttributeDictionaryFile, out mTadWithoutImports, out _);

      InitializeComponent();

      SetCompareGhost(compareGhost);

      mSiblings = new ObservableCollection<CompareGhostViewModel>(siblings);
      // Binding through a view of the observable collection means Remove calls elsewhere update
      // the list immediately.
      lvControls.ItemsSource = new CollectionViewSource() { Source = mSiblings }.View;
      // With at least one sibling this fires lvControls_SelectionChanged, which fills the
      // attribute rows; with none, the attribute list stays empty.
      lvControls.SelectedIndex = 0;

      // mLastSortedColumn is still null here, so this sorts ascending on IsAttributeEqual, which
      // lists unequal (false) rows first.
      SortRows(gvcMatching);

      mXrayApplication.TargetCreated += ParentControlContainer_TargetCreated;
      mXrayApplication.TargetDestroyed += ParentControlContainer_TargetDestroyed;
    }

    /// <summary>
    /// Returns true only when Finish set DialogResult; Cancel or closing the window yields false or
    /// null, and null maps to false.
    /// </summary>
    public static bool ShowCompareForm(CompareGhostViewModel compareGhost, List<CompareGhostViewModel> siblings, XrayMaster xrayMaster, IAdapter adapter, IXrayApplication xrayApplication) {
      var form = new CompareControlsForm(compareGhost, siblings, xrayMaster, adapter, xrayApplication);
      return form.ShowDialog().GetValueOrDefault();
    }

    private void ParentControlContainer_TargetDestroyed(object sender, GeneralVirtualTargetEventArgs e) {
      // Reacts only when the destroyed target is the ghost being compared against; destroyed
      // siblings are ignored.
      if (e.Target is VirtualControl vParent &&
        mCompareGhost.Ghost.TorrovioId == vParent.TorrovioId) {
        MessageBox.Show($"{mCompareGhost.DisplayName} is no longer matching, form will now exit.", "Form Closing", MessageBoxButton.OK, MessageBoxImage.Exclamation);

        OnCompareOptionRemoved(mCompareGhost.DisplayName);

        // Close is run through the window's Dispatcher so that it executes on the UI thread.
        this.Dispatcher.Invoke(() => {
          this.Close();
        });
      }
    }

    private void ParentControlContainer_TargetCreated(object sender, GeneralVirtualTargetEventArgs e) {
      var item = e.Target as VirtualControl;
      if (item is not null) {
        // A newly created target that matches a sibling's id removes that sibling from the
        // candidates.
        var matchedSibling = mSiblings.FirstOrDefault(sibling => sibling.Ghost.TorrovioId == item.TorrovioId);
        if (matchedSibling is null) return;

        this.Dispatcher.Invoke(() => {
          mSiblings.Remove(matchedSibling);
        });

        OnCompareOptionRemoved(matchedSibling.DisplayName);
      }
    }

    private void OnCompareOptionRemoved(string displayName) {
      CompareOptionRemoved?.Invoke(this, new CompareOptionRemovedArgs() { OptionDisplayName = displayName });
    }

    private void SetCompareGhost(CompareGhostViewModel compareGhost) {
      mCompareGhost = compareGhost;
      // Also called after a merge in which the compared ghost loses, so the title and the column
      // header follow the new winner.
      this.Title = "Compare Controls - " + compareGhost.DisplayName;
      gvcCompareName.Header = compareGhost.DisplayName;
    }

    private void lvControls_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      var compareControl = lvControls.SelectedItem as CompareGhostViewModel;
      if (compareControl is null) return;

      gvcSelectedName.Header = compareControl.DisplayName;

      List<CompareAttributeViewModel> listViewSource = new List<CompareAttributeViewModel>();
      // Builds one row per attribute with positive weight on the selected sibling that also exists
      // on the compared ghost. For example, a sibling with Text (weight 5) and Name (weight 0),
      // compared against a ghost that has Text, gives a single Text row.
      foreach (var kvp in compareControl.Ghost.Attributes.AttributeCollectionDictionary) {
        if (kvp.Value.Weight <= 0) continue;
        if (mCompareGhost.Ghost.Attributes.AttributeCollectionDictionary.TryGetValue(kvp.Key, out var typeAttr)) {
          listViewSource.Add(new CompareAttributeViewModel { TypeAttribute = kvp.Value, CompareTypeAttribute = typeAttr });
        }
      }
      lvAttributes.ItemsSource = listViewSource;
    }

    private void btnMerge_Click(object sender, RoutedEventArgs e) {
      var siblingGhost = lvControls.SelectedItem as CompareGhostViewModel;
      if (siblingGhost is null) return;

      // Lazy query over the current rows; it is enumerated once by MergeControlsForm and again
      // when the names are collected below.
      var unequalAttrs = (lvAttributes.ItemsSource as IEnumerable<CompareAttributeViewModel>).Where(attr => !attr.IsAttributeEqual);
      if (MergeControlsForm.ShowForm(mCompareGhost, siblingGhost, mCompareGhost.Ghost.RealTypeName, unequalAttrs, this, out var deleteSource, out var mergeToSharedTad)) {
        int removedTorrovioId;
        List<string> attributeNames = new List<string>();
        unequalAttrs.ForEach(attr => {
          attributeNames.Add(attr.TypeAttribute.AttributeName);
        });

        //Remove the ghost on the loser side of the merge
        if (deleteSource) {
          removedTorrovioId = siblingGhost.Ghost.TorrovioId;
          siblingGhost.Removed = true;
        }
        else {
          removedTorrovioId = mCompareGhost.Ghost.TorrovioId;
          mCompareGhost.Removed = true;
          // The sibling wins, so it becomes the compared ghost for any later merges in this
          // dialog.
          SetCompareGhost(siblingGhost);
        }
        mChangeSet.RemovedGhostTorrovioIds.Add(removedTorrovioId);
        // Any pending attribute removals for the discarded ghost are dropped, since the whole
        // ghost is being removed.
        GhostChange changeToRemove = mChangeSet.GhostChanges.FirstOrDefault(change => change.TorrovioId == removedTorrovioId);
        if (changeToRemove != null)
          mChangeSet.GhostChanges.Remove(changeToRemove);

        //Remove the attributes on the winning side of the merge
        GhostChange existingChange = mChangeSet.GhostChanges.FirstOrDefault(change => change.TorrovioId == mCompareGhost.Ghost.TorrovioId);
        if (existingChange == null) {
          mChangeSet.GhostChanges.Add(new GhostChange() {
            TorrovioId = mCompareGhost.Ghost.TorrovioId,
            AttributeNamesToRemove = attributeNames
          });
        }
        else {
          //This version removes duplicates
          existingChange.AttributeNamesToRemove.AddRange(attributeNames.Where(attrName => !existingChange.AttributeNamesToRemove.Any(other => other.Equals(attrName, StringComparison.OrdinalIgnoreCase))).ToList());
        }

        //Merge the attributes to the shared TAD
        if (mergeToSharedTad) {
          mChangeSet.ReloadTad = true;
          // Full attribute set, imports included, used as the source for copying the type and its
          // attributes.
          var allControlAttrs = mTad.TypeAttributes[mCompareGhost.Ghost.RealTypeName];
          if (!mTadWithoutImports.TypeAttributes.TryGetValue(mCompareGhost.Ghost.RealTypeName, out var typeAttrsWithoutImports)) {
            // The type is created in the editable dictionary with the same base type when it is
            // not there yet.
            typeAttrsWithoutImports = mTadWithoutImports.AddType(mCompareGhost.Ghost.RealTypeName, allControlAttrs.BaseTypeName);
          }
          foreach (string attrName in attributeNames) {
            if (!typeAttrsWithoutImports.AttributeCollectionDictionary.TryGetValue(attrName, out var existingAttr)) {
              // An attribute that exists only through imports is cloned into the editable
              // dictionary so the override can be stored there.
              existingAttr = allControlAttrs.AttributeCollectionDictionary[attrName].Clone(null, null);
              typeAttrsWithoutImports.AttributeCollectionDictionary.Add(attrName, existingAttr);
            }

            // Weight 0 takes the attribute out of comparisons, since SelectionChanged skips
            // attributes whose weight is 0 or less.
            existingAttr.Weight = 0;
          }
        }
        
        // The sibling always leaves the list; if it won, it is now the compared ghost instead.
        mSiblings.Remove(siblingGhost);
      }
    }

    private void lvAttributesColumnHeader_Click(object sender, RoutedEventArgs e) {
      var gridViewColumnHeader = e.OriginalSource as GridViewColumnHeader;
      // Clicks can come from header parts other than GridViewColumnHeader, and a header without a
      // column is ignored too.
      if (gridViewColumnHeader is null) return;

      var gvc = gridViewColumnHeader.Column as GridViewColumn;
      if (gvc == null) {
        return;
      }

      SortRows(gvc);
    }

    private void SortRows(GridViewColumn source) {
      // With no sort applied this yields a default SortDescription whose Direction is Ascending.
      var currentSortDescription = lvAttributes.Items.SortDescriptions.FirstOrDefault();

      ListSortDirection direction;
      // A new column always starts ascending, and the same column toggles. Clicking Weight three
      // times gives ascending, then descending, then ascending again.
      if (source != mLastSortedColumn || currentSortDescription.Direction == ListSortDirection.Descending) {
        direction = ListSortDirection.Ascending;
      }
      else {
        direction = ListSortDirection.Descending;
      }

      lvAttributes.Items.SortDescriptions.Clear();
      if (source == gvcMatching) {
        lvAttributes.Items.SortDescriptions.Add(new SortDescription("IsAttributeEqual", direction));
        // Ties within the matching groups are ordered by attribute name.
        lvAttributes.Items.SortDescriptions.Add(new SortDescription("TypeAttribute.AttributeName", ListSortDirection.Ascending));
      }
      else if (source == gvcAttribute) {
        lvAttributes.Items.SortDescriptions.Add(new SortDescription("TypeAttribute.AttributeName", direction));
      }
      else if (source == gvcWeight) {
        lvAttributes.Items.SortDescriptions.Add(new SortDescription("TypeAttribute.Weight", direction));
      }
      else if (source == gvcCompareName) {
        lvAttributes.Items.SortDescriptions.Add(new SortDescription("CompareTypeAttribute.Value", direction));
      }
      else if (source == gvcSelectedName) {
        lvAttributes.Items.SortDescriptions.Add(new SortDescription("TypeAttribute.Value", direction));
      }

      mLastSortedColumn = source;
    }

    private void miHighlight_Click(object sender, RoutedEventArgs e) {
      mSelectedControlHighlightVerb?.Invoke();
    }

    private void lvControls_MouseDown(object sender, MouseButtonEventArgs e) {
      if (e.RightButton != MouseButtonState.Pressed) return;
      mRightClickedControl = e.Source as CompareGhostViewModel;
    }

    /// <summary>
    /// The context menu opens only when the element's Tag holds a ghost whose URI parses and
    /// resolves to a live target. Otherwise Handled suppresses the menu.
    /// </summary>
    private void TextBlock_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
      if (sender is FrameworkElement frameworkElement &&
        frameworkElement.Tag is CompareGhostViewModel compareGhost &&
        IpcUri.Parse(compareGhost.Ghost.CurrentInstanceUri, out var uri) &&
        mXrayApplication.XrayGetTarget(uri) is ITarget target) {

        var targetDesigner = mTargetDesignerContainer.GetDesigner(target);
        mSelectedControlHighlightVerb = targetDesigner.GetDesignerVerb("Highlight");
        return;
      }

      e.Handled = true;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e) {
      DialogResult = false;
      Close();
    }

    /// <summary>
    /// The editable dictionary is saved on every Finish, even when no merge happened. The change
    /// set is then sent as JSON for the application to apply.
    /// </summary>
    private void btnFinish_Click(object sender, RoutedEventArgs e) {
      //We always need to save the TAD if we did a merge
      //Do not reload it though, since that would overwrite informatino stored in memory that we don't want to lose
      var dataLoader = new FileDataLoader<TypeAttributeDictionary>(mProjectXrayContentBridgeService);
      dataLoader.SaveData(mTadWithoutImports, mXrayMaster.TypeAttributeDictionaryFile);

      var changeSetJson = JsonConvert.SerializeObject(mChangeSet);
      mXrayApplication.XrayApplyChangeSet(changeSetJson);
      DialogResult = true;
      Close();
    }

    private void Window_Closing(object sender, CancelEventArgs e) {
      // Unsubscribing stops the closed form from removing siblings or closing again when later
      // targets change.
      if (mXrayApplication is not null) {
        mXrayApplication.TargetCreated -= ParentControlContainer_TargetCreated;
        mXrayApplication.TargetDestroyed -= ParentControlContainer_TargetDestroyed;
      }
    }
  }



  public class CompareGhostViewModel {
    public string DisplayName { get; set; }
    public Ghost Ghost { get; set; }
    public MatchControl Control { get; set; }
    /// <summary>
    /// True when a matching control is attached.
    /// </summary>
    public bool HasControl { get { return Control != null;  } }
    public bool Removed { get; set; }
  }

  public class CompareAttributeViewModel {
    public int Weight { get { return TypeAttribute.Weight; } }
    public TypeAttribute TypeAttribute { get; set; }
    public TypeAttribute CompareTypeAttribute { get; set; }
    /// <summary>
    /// Missing compare attributes compare against null through the null-conditional, so such rows
    /// count as unequal.
    /// </summary>
    public bool IsAttributeEqual { get { return TypeAttribute.Value == CompareTypeAttribute?.Value; } }
    /// <summary>
    /// Hidden rather than Collapsed, so the icon keeps its layout space in the row.
    /// </summary>
    public Visibility GreenCheckmarkVisibility {
      get {
        if (!IsAttributeEqual)
          return Visibility.Hidden;
        return Visibility.Visible;
      }
    }
    /// <summary>
    /// Always the opposite of GreenCheckmarkVisibility.
    /// </summary>
    public Visibility RedXVisibility {
      get {
        if (!IsAttributeEqual)
          return Visibility.Visible;
        return Visibility.Hidden;
      }
    }

    public override string ToString() {
      // Used as the row's text wherever the item is shown without a template.
      return TypeAttribute.AttributeName;
    }
  }

  public class CompareOptionRemovedArgs : EventArgs {
    public string OptionDisplayName { get; set; }
  }
}
