/*
 * The common node of the test explorer tree. Each node has an identity, a name, a type, a parent
 * link, a sorted collection of children, and bindable execution and modification state. Children
 * are ordered through CompareTo, which puts folders first, orders test cases by sort order and
 * orders everything else by name. Derived container and test-case nodes override the state
 * properties to compute or forward values, and the refresh methods re-raise change notifications
 * so bound views read those computed values again.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;
using System.Linq;
using Torrovio.Studio.Shared.Extensions;
using Newtonsoft.Json;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents the parent model for all the nodes in TestExplorer
    /// </summary>
    [DebuggerDisplay("{Name} - {Path}")]
    public class TestExplorerItemModel : ModelBindableBase, IDisposable, IComparable<TestExplorerItemModel>
    {
        /// <summary>
        /// The status and state fields start as Undetermined. Subclasses that override the matching
        /// getters bypass these fields entirely.
        /// </summary>
        private string mName;
        private ImageSource mImage;
        private TestExplorerItemType mItemType;
        private ExecutionStatus mExecutionStatus = ExecutionStatus.Undetermined;
        private bool mIsModified;
        private ExecutionState mExecutionState = ExecutionState.Undetermined;
        private string mTooltip;
        private int mSortOrder;

        /// <summary>
        /// Gets or sets the component identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public ComponentIdentity Id { get; set; } = ComponentIdentity.Empty;

        /// <summary>
        /// Gets or sets the node's name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public virtual string Name
        {
            get { return mName; }

            set
            {
                mName = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Gets or sets the node's path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the node's image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public ImageSource Image
        {
            get
            {
                return mImage;
            }
            set
            {
                mImage = value;
                RaisePropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// Gets a value indicating the type of the node.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public virtual TestExplorerItemType ItemType
        {
        // Derived node types override this with a fixed value, so the stored field matters only
        // for a plain TestExplorerItemModel.
        get
            {
                return mItemType;
            }
            set
            {
                mItemType = value;
                RaisePropertyChanged(nameof(ItemType));
            }
        }

        /// <summary>
        /// Gets the children items in this node.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public SortedObservableCollection<TestExplorerItemModel> Items { get; } = new SortedObservableCollection<TestExplorerItemModel>();

        /// <summary>
        /// Gets or sets the parent of the current node.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public TestExplorerItemModel Parent { get; set; }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public virtual int Count => Items.Flatten(x => x.Items).OfType<TestCaseItemModel>().Count();

        /// <summary>
        /// Gets the count visibility.
        /// </summary>
        /// <value>
        /// The count visibility.
        /// </value>
        public Visibility CountVisibility
        {
            get
            {
                // Count walks all descendants through Items and counts the test-case nodes, so it
                // is recomputed on every read. The badge shows only for automation and folder
                // nodes with at least one test case; a project with 5 cases stays collapsed.
                if (Count == 0)
                {
                    return Visibility.Collapsed;
                }

                if (ItemType != TestExplorerItemType.Automation && ItemType != TestExplorerItemType.Folder)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Test case model - ExecutionStatus value: Attribute Execution result status
        /// </summary>
        public virtual ExecutionStatus ExecutionStatus
        {
            get
            {
                return mExecutionStatus;
            }
            set
            {
                mExecutionStatus = value;
                RaisePropertyChanged(nameof(ExecutionStatus));
            }
        }

        /// <summary>
        /// Test case model - Execution ExecutionState value: Attribute Execution result state
        /// </summary>
        [JsonIgnore]
        public virtual ExecutionState ExecutionState
        {
            // Marked JsonIgnore, so this transient state is left out when the model is serialized
            // with Newtonsoft.Json. ExecutionStatus carries no such attribute.
            get
            {
                return mExecutionState;
            }
            set
            {
                mExecutionState = value;
                RaisePropertyChanged(nameof(ExecutionState));
            }
        }

        /// <summary>
        /// Capture if node is modified or not.        
        /// </summary>        
        [JsonIgnore]
        public virtual bool IsModified
        {
            get
            {
                return mIsModified;
            }
            set
            {
                mIsModified = value;
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>
        /// Gets or sets the order for test case execution.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        [JsonIgnore]
        public virtual int SortOrder
        {
            // For test cases, CompareTo reads 0 as having no explicit order.
            get { return mSortOrder; }
            set
            {
                mSortOrder = value;
                RaisePropertyChanged(nameof(SortOrder));
            }
        }

        /// <summary>
        /// The Tooltip of the node
        /// </summary>
        [JsonIgnore]
        public string Tooltip
        {
            get
            {
                return mTooltip;
            }
            set
            {
                mTooltip = value;
                RaisePropertyChanged(nameof(Tooltip));
            }
        }

        /// <summary>
        /// Compares the specified model with current node.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public int CompareTo(TestExplorerItemModel model)
        {
            // Treats the two nodes as equal, returning 0, when the other node is null or either
            // name is blank.
            if (model == null || string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(model.Name))
            {
                return 0;
            }

            // Folders sort ahead of every other node type, and two folders fall through to name
            // comparison.
            if (ItemType == TestExplorerItemType.Folder && model.ItemType != TestExplorerItemType.Folder)
            {
                return -1;
            }

            if (ItemType != TestExplorerItemType.Folder && model.ItemType == TestExplorerItemType.Folder)
            {
                return 1;
            }

            // Test cases are sorted based on SortOrder
            if (ItemType == TestExplorerItemType.TestCase && model.ItemType == TestExplorerItemType.TestCase)
            {
                // The explicit order applies as soon as either side is nonzero. For example,
                // SortOrder 0 against 3 gives -1, so the unordered case goes first, while 0
                // against 0 falls back to names.
                if (SortOrder != 0 || model.SortOrder != 0)
                {
                    return SortOrder.CompareTo(model.SortOrder);
                }
            }

            // The comparison is culture-aware and ignores case, so 'alpha' and 'Alpha' compare
            // equal.
            return string.Compare(Name, model.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Refreshes the properties.
        /// </summary>
        /// <exclude />
        [ExcludeFromCodeCoverage]
        public void RefreshProperties()
        {
            // Count and CountVisibility are computed, so they must be re-announced after the
            // children change for bindings to read them again.
            RaisePropertyChanged(nameof(Count));
            RaisePropertyChanged(nameof(CountVisibility));
            UpdateExecutionDetails();
        }

        /// <summary>
        /// Refreshes the execution details.
        /// </summary>
        /// <exclude />
        [ExcludeFromCodeCoverage]
        public void UpdateExecutionDetails()
        {
            // Container nodes compute these two values from their children, so raising them here
            // is how a parent's display follows child updates.
            RaisePropertyChanged(nameof(ExecutionState));
            RaisePropertyChanged(nameof(ExecutionStatus));
        }

        /// <summary>
        /// Updates the state.
        /// </summary>
        /// <exclude />
        [ExcludeFromCodeCoverage]
        public virtual void UpdateState()
        {
            // Only raises a notification and changes no flag. Overrides add the step that passes
            // the refresh to the parent.
            RaisePropertyChanged(nameof(IsModified));
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>        
        public void Dispose()
        {
            // Drops only the image reference; the children and Parent are left as they are.
            mImage = null;
        }
    }
}
