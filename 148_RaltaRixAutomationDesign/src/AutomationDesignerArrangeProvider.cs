/*
 * Lays out the blocks of an automation diagram by first giving each block a row and column in a
 * grid and then turning those indices into positions on the canvas. ArrangeBlocks picks root
 * blocks in a fixed order: exit labels, entry points, events, labels, and then nodes that no
 * execution link enters. For each root, ProcessBlock walks the links recursively through
 * ArrangeBlock, which fills mIndexedBlocks with input, current and output blocks.
 * ProcessIndexedBlocks then places that grid below everything placed so far, using the static
 * mTopUsed and mLeftUsed and the mProcessedBlocks obstacle list. Options come from the designer
 * options service and are reloaded whenever the change notifier fires.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// Owns per-run layout state, which Cleanup resets after every public arrange call, and a
	/// subscription to option changes, which Dispose removes.
	/// </summary>
	public class AutomationDesignerArrangeProvider : IDisposable
	{
		#region MemberVariables

		private AutomationDesignerControl mAutomationDesignerControl;
		/// <summary>
		/// Blocks that already have their final location in this run; ProcessIndexedBlocks skips
		/// them and IsOverlapping tests against them.
		/// </summary>
		private List<Northwoods.Go.GoObject> mProcessedBlocks;
		/// <summary>
		/// Pending grid for the current root: ArrangeBlock fills it and ProcessIndexedBlocks
		/// empties it.
		/// </summary>
		private IndexedBlockCollection mIndexedBlocks;
		/// <summary>
		/// Static, so every instance shares it: the lowest bottom edge placed so far. Each new grid
		/// row starts one vertical margin below it.
		/// </summary>
		private static float mTopUsed;
		/// <summary>
		/// Static left origin used for every grid row; only the entry, exit and single-block paths
		/// and Cleanup change it.
		/// </summary>
		private static float mLeftUsed;
		/// <summary>
		/// True only inside ArrangeEntryPoints, so overlapping blocks restart at the entry X
		/// instead of the plain margin.
		/// </summary>
		private bool mIsProcessingEntryPointFlow;
		/// <summary>
		/// One-shot flags set when parameter blocks are indexed; ArrangeCurrentBlock reads them to
		/// choose a column and then clears them.
		/// </summary>
		private bool mHasOutputParamBlock;
		private bool mHasInputParamBlock;
		private bool mFitToView;
		/// <summary>
		/// When set, an execution successor that currently lies left of its predecessor is moved to
		/// the next grid row.
		/// </summary>
		private bool mRetainWrappedBlocks;
		private bool mArrangeEntryExitBlocks;
		private AutoArrangeOptions mArrangeOptions;
		private float mHorizontalMargin;
		private float mVerticalMargin;
		private PointF mEntryPointPos;
		private PointF mExitPointPos;
		private IAutomationDesignerOptionsChangeNotifier mDesignerOptionsChangeNotifier;
		private AutomationDesignerOptionsModel mAutomationDesignerOptionsModel;
		private IAutomationDesignerOptionsService mAutomationDesignerOptionsService;
		/// <summary>
		/// Step used to stagger parameter blocks that share a column.
		/// </summary>
		private const float PARAM_BLOCK_OFFSET = 10;
		private const string EXIT = "Exit";

		#endregion MemberVariables

		#region ctor/dtor/private methods

		/// <summary>
		/// Needs the options service and the change notifier from the control's Automator; a null
		/// control throws ArgumentNullException.
		/// </summary>
		public AutomationDesignerArrangeProvider(AutomationDesignerControl automationDesignerControl)
		{
			mAutomationDesignerControl = automationDesignerControl ?? throw new ArgumentNullException(nameof(automationDesignerControl));
			mProcessedBlocks = new List<Northwoods.Go.GoObject>();
			mIndexedBlocks = new IndexedBlockCollection();
			mAutomationDesignerOptionsService = automationDesignerControl.Automator.Site.GetService<IAutomationDesignerOptionsService>(true);
			// Must follow the service assignment above, because it reads the model from that
			// service.
			LoadArrangeOptions();
			mDesignerOptionsChangeNotifier = automationDesignerControl.Automator.ServiceContainer.GetService<IAutomationDesignerOptionsChangeNotifier>(true);
			mDesignerOptionsChangeNotifier.DesignerOptionsChanged += OnDesignerOptionsChanged;
		}

		/// <summary>
		/// Drops all references and unsubscribes from the notifier; the collections are null
		/// afterwards, so the instance is not for further arranging.
		/// </summary>
		public void Dispose()
		{
			mProcessedBlocks = null;
			mIndexedBlocks = null;
			mAutomationDesignerControl = null;
			mAutomationDesignerOptionsModel = null;
			if (mDesignerOptionsChangeNotifier != null)
			{
				mDesignerOptionsChangeNotifier.DesignerOptionsChanged -= OnDesignerOptionsChanged;
				mDesignerOptionsChangeNotifier = null;
			}
		}

		#endregion ctor/dtor/private methods

		#region Public Methods
		/// <summary>
		/// Uses the default option from the last loaded options model.
		/// </summary>
		public void ArrangeBlocks()
		{
			ArrangeBlocks(mArrangeOptions);
		}

		/// <summary>
		/// Roots are processed in a fixed order so that later roots treat earlier ones as
		/// obstacles; link rerouting and free-standing blocks come last, and Cleanup plus the
		/// optional FitToView run even when arranging throws.
		/// </summary>
		public void ArrangeBlocks(AutoArrangeOptions autoArrangeOption)
		{
			try
			{
				// Row wrapping is enabled only for RetainWrappedBlocks.
				mRetainWrappedBlocks = autoArrangeOption == AutoArrangeOptions.RetainWrappedBlocks ? true : false;
				if (mArrangeEntryExitBlocks)
				{
					// Exit labels are placed first from their configured position;
					// ArrangeEntryPoints then sets its own origin.
					ArrangeExitPoints();
					ArrangeEntryPoints();
				}
				else
				{
					// Without separate entry/exit placement, entry points start from the current
					// origin, which is zero after a Cleanup.
					mAutomationDesignerControl.Document.OfType<EntryPointBlock>().ForEach(ProcessBlock);
				}

				mAutomationDesignerControl.Document.OfType<EventBlock>().ForEach(ProcessBlock);

				// Exit labels placed above are skipped; the rest keep their existing top-to-bottom
				// order.
				mAutomationDesignerControl.Document.OfType<LabelBlock>().Where(b => !mProcessedBlocks.Contains(b)).OrderBy(b => b.Top).ForEach(ProcessBlock);

				// Catches every remaining root, meaning a node with no incoming execution link
				// that is not yet placed.
				mAutomationDesignerControl.Document.OfType<Northwoods.Go.GoNode>().Where(node => !SourceExecutionLinks(node).Any() && !mProcessedBlocks.Contains(node)).ForEach(ProcessBlock);

				// Routes are recalculated only after all moves, so the links follow the final
				// positions.
				mAutomationDesignerControl.Document.OfType<AutomationLink>().ForEach(link => link.CalculateRoute());

				// Each row call places a new band below mTopUsed, so the unanchored comments sit
				// under the flows and the unlinked nodes sit under the comments.
				ArrangeDisconnectedBlocksInRow(mAutomationDesignerControl.Document.OfType<CommentBlock>().Where(comment => comment.Anchor == null));

				ArrangeDisconnectedBlocksInRow(mAutomationDesignerControl.Document.OfType<Northwoods.Go.GoNode>().Where(node => IsDisconnected(node) && !mProcessedBlocks.Contains(node)));
			}
			finally
			{
				Cleanup();
				if (mFitToView)
					((IAutomationView)mAutomationDesignerControl).FitToView();
			}
		}

		/// <summary>
		/// Places one block and its linked subgraph from the given point. The top is reduced by the
		/// margin because ProcessIndexedBlocks adds it back: with startTop 100 and margin 20,
		/// mTopUsed becomes 80 and the first row lands at 100. Only blocks placed in this call
		/// count as obstacles.
		/// </summary>
		public void ArrangeBlock(Northwoods.Go.GoObject block, float startLeft, float startTop)
		{
			if (block == null)
			{
				throw new ArgumentNullException(nameof(block));
			}
			try
			{
				mTopUsed = startTop - mVerticalMargin;
				mLeftUsed = startLeft;
				ProcessBlock(block);
			}
			finally
			{
				Cleanup();
			}
		}
		#endregion Public Methods

		#region Helper Methods

		/// <summary>
		/// New options take effect on the next arrange call.
		/// </summary>
		private void OnDesignerOptionsChanged(object sender, EventArgs e)
		{
			LoadArrangeOptions();
		}
		private void LoadArrangeOptions()
		{
			mAutomationDesignerOptionsModel = mAutomationDesignerOptionsService.GetModel();
			mHorizontalMargin = mAutomationDesignerOptionsModel.ArrangeHorizontalMargin;
			mVerticalMargin = mAutomationDesignerOptionsModel.ArrangeVerticalMargin;
			mEntryPointPos = mAutomationDesignerOptionsModel.ArrangeEntryBlockPosition;
			mExitPointPos = mAutomationDesignerOptionsModel.ArrangeExitLabelPosition;
			mArrangeEntryExitBlocks = mAutomationDesignerOptionsModel.ArrangeEntryExitBlocks;
			mArrangeOptions = mAutomationDesignerOptionsModel.ArrangeDefaultOption;
			mFitToView = mAutomationDesignerOptionsModel.ArrangeWithFitToView;
		}

		/// <summary>
		/// Resets everything one run leaves behind, including the static origin, so the next run
		/// starts from zero.
		/// </summary>
		private void Cleanup()
		{
			mHasOutputParamBlock = false;
			mHasInputParamBlock = false;
			mTopUsed = 0;
			mLeftUsed = 0;
			mProcessedBlocks.Clear();
			mIndexedBlocks.Clear();
		}

		/// <summary>
		/// Arrange all the blocks, in a Row with separation defined by the vertical margin
		/// </summary>
		/// <param name="goObjects">A List of all Disconnected Go Nodes or Comment blocks</param>
		private void ArrangeDisconnectedBlocksInRow(IEnumerable<Northwoods.Go.GoObject> goObjects)
		{
			// Row 0 with an increasing column index places the blocks left to right; blocks that
			// are already indexed keep their entry.
			int colIndex = 0;
			foreach (var goObject in goObjects)
			{
				if (!mIndexedBlocks.Contains(goObject))
				{
					mIndexedBlocks.Add(goObject, colIndex++, 0); //Each disconnected block gets its own column
				}
			}
			ProcessIndexedBlocks();
		}

		/// <summary>
		/// Starts at column 1 so that input parameter blocks, which go one column left, land in
		/// column 0.
		/// </summary>
		private void ProcessBlock(Northwoods.Go.GoObject block)
		{
			ArrangeBlock(block, 1, 0);
			ProcessIndexedBlocks();
		}

		/// <summary>
		/// Recursive step: inputs are indexed first, then the block itself, which may bump colIndex
		/// through ref, and then outputs from the possibly bumped column. The exit flag holds only
		/// when an ExitPointBlock is reached by an execution link and not also by a data link.
		/// </summary>
		private void ArrangeBlock(Northwoods.Go.GoObject block, int colIndex, int rowIndex, bool isOutputParamBlock = false)
		{
			var isConnectedToEntry = FromExecutionNode(block) is EntryPointBlock;
			var isConnectedToExit = ToExecutionNodes(block).OfType<ExitPointBlock>().Any() && !ToDataNodes(block).OfType<ExitPointBlock>().Any();
			ArrangeInputBlocks(block, colIndex, rowIndex, isConnectedToEntry);
			ArrangeCurrentBlock(block, ref colIndex, rowIndex, isConnectedToEntry, isOutputParamBlock);
			ArrangeOutputBlocks(block, colIndex, rowIndex, isConnectedToExit);
		}

		/// <summary>
		/// FromNodes yields only data providers. They go one column left, or into the same column
		/// when the block follows an entry point so they do not fall left of it; blocks already
		/// indexed are left where they are.
		/// </summary>
		private void ArrangeInputBlocks(Northwoods.Go.GoObject block, int colIndex, int rowIndex, bool isConnectedToEntry)
		{
			// Handle Input Blocks
			foreach (var inputParamBlock in FromNodes(block))
			{
				if (!mIndexedBlocks.Contains(inputParamBlock))
				{
					mHasInputParamBlock = true;
					var inBlockCol = isConnectedToEntry ? colIndex : colIndex - 1;
					UpdateIndexedBlocks(inputParamBlock, inBlockCol, rowIndex, false, true);
				}
			}
		}

		/// <summary>
		/// Example: colIndex 1 with inputs just indexed and linked to an entry: the inputs are in
		/// column 1, so the block and everything after it move to column 2. A pending output flag
		/// likewise pushes an output parameter block one column right.
		/// </summary>
		private void ArrangeCurrentBlock(Northwoods.Go.GoObject block, ref int colIndex, int rowIndex, bool isConnectedToEntry, bool isOutputParamBlock)
		{
			var blockColIndex = colIndex;
			if (mHasInputParamBlock)
			{
				blockColIndex = isConnectedToEntry ? ++colIndex : colIndex;
				mHasInputParamBlock = false;
			}
			else if (mHasOutputParamBlock)
			{
				blockColIndex = isOutputParamBlock ? ++colIndex : colIndex;
				mHasOutputParamBlock = false;
			}
			var hasCommentBlock = mAutomationDesignerControl.Document.OfType<CommentBlock>().Any(comment => comment.Anchor == block);

			if (hasCommentBlock)
			{
				// Anchored comments are indexed just before their block in the same cell, so a new
				// cell yields them first when it is placed.
				var commentBlocks = mAutomationDesignerControl.Document.OfType<CommentBlock>().Where(comment => comment.Anchor == block).ToList();
				foreach (var commentBlock in commentBlocks)
				{
					UpdateIndexedBlocks(commentBlock, blockColIndex, rowIndex, true);
				}
			}
			UpdateIndexedBlocks(block, blockColIndex, rowIndex, true);
		}

		/// <summary>
		/// Linked to an exit: data outputs stay in this column and execution successors skip one
		/// extra column (colIndex 2 puts successors in column 4). Otherwise execution successors
		/// are indexed first.
		/// </summary>
		private void ArrangeOutputBlocks(Northwoods.Go.GoObject block, int colIndex, int rowIndex, bool isConnectedToExit)
		{
			//Processing the Output and Execution blocks
			if (isConnectedToExit)
			{
				ProcessDataNodes(block, colIndex, rowIndex);
				ProcessExecutionNodes(block, colIndex + 1, rowIndex);
			}
			else
			{
				ProcessExecutionNodes(block, colIndex, rowIndex);
				ProcessDataNodes(block, colIndex, rowIndex);
			}
		}

		/// <summary>
		/// Sets the output flag before recursing, so ArrangeCurrentBlock puts each new data target
		/// one column right (column 2 becomes column 3).
		/// </summary>
		private void ProcessDataNodes(Northwoods.Go.GoObject block, int colIndex, int rowIndex)
		{
			//Recursively sets the out param blocks
			foreach (var optBlock in ToDataNodes(block))
			{
				if (!mIndexedBlocks.Contains(optBlock))
				{
					mHasOutputParamBlock = true;
					ArrangeBlock(optBlock, colIndex, rowIndex, true);
				}
			}
		}

		/// <summary>
		/// A successor that is already indexed is not recursed again, which stops cycles, and it
		/// loses its output-parameter mark.
		/// </summary>
		private void ProcessExecutionNodes(Northwoods.Go.GoObject block, int colIndex, int rowIndex)
		{
			//Recursively sets the applicable blocks
			foreach (var block1 in ToExecutionNodes(block))
			{
				var indexedBlock = default(IndexedBlock);
				if (mIndexedBlocks.TryFind(block1, out indexedBlock))
				{
					indexedBlock.IsOutputParam = false;
					continue;
				}
				// Wrapping applies only when enabled and the successor currently sits left of this
				// block.
				var newRowIndex = mRetainWrappedBlocks && block1.Left < block.Left ? rowIndex + 1 : rowIndex;
				ArrangeBlock(block1, colIndex + 1, newRowIndex);
			}
		}

		/// <summary>
		/// The first index wins: a later visit can only move a block to a larger column, and only
		/// when updateIfExists is set. Its row and parameter flags never change. Example: a block
		/// indexed at column 2 and reached again from column 4 moves to column 4.
		/// </summary>
		private void UpdateIndexedBlocks(Northwoods.Go.GoObject block, int colIndex, int rowIndex, bool updateIfExists = false, bool inputParam = false, bool outputParam = false)
		{
			//Checks if the Block exists already in the IndexedBlocks, and update the colIndex of it only if the new ColIndex is more then the current on.
			var indexedBlock = default(IndexedBlock);
			if (mIndexedBlocks.TryFind(block, out indexedBlock))
			{
				if (updateIfExists && colIndex > indexedBlock.ColIndex)
				{
					indexedBlock.ColIndex = colIndex;
				}
				return;
			}
			mIndexedBlocks.Add(block, colIndex, rowIndex, inputParam, outputParam);
		}

		/// <summary>
		/// Converts the grid to locations. Rows go in ascending order, each starting one margin
		/// below mTopUsed at mLeftUsed; columns go left to right; blocks in one cell stack
		/// downward. mProcessedBlocks is kept across calls so that later roots avoid earlier ones.
		/// </summary>
		private void ProcessIndexedBlocks()
		{
			var overlapped = false;
			foreach (var rowIndex in mIndexedBlocks.DistinctRows)
			{
				var colTop = mTopUsed + mVerticalMargin;
				var colLeft = mLeftUsed;
				foreach (var colIndex in mIndexedBlocks.GetDistinctCols(rowIndex))
				{
					var colBottom = colTop;
					var existingColLeft = colLeft;
					var offset = 0;
					var prevInputRight = 0f;
					foreach (var indexedBlock in mIndexedBlocks.GetBlocks(rowIndex, colIndex))
					{
						if (mProcessedBlocks.Contains(indexedBlock))
							continue;

						var fromNode = FromNode(indexedBlock);

						// Aligns the block no higher than the top of its first source block; with
						// no source, 0 leaves colBottom unchanged.
						colBottom = Math.Max(colBottom, fromNode?.Top ?? 0);

						var blkIndexed = default(IndexedBlock);
						mIndexedBlocks.TryFind(indexedBlock, out blkIndexed);

						// Parameter blocks are stacked with offsets instead of taking the
						// preferred position.
						var isNotLinkedMultiple = blkIndexed.IsInputParam || blkIndexed.IsOutputParam;
						//preferred position
						PointF position = GetNextBlockPosition(indexedBlock, colBottom, existingColLeft, colIndex);
						// && binds before ||: the flag stays set from earlier blocks in the cell
						// only for parameter blocks, while other blocks use just their own overlap
						// test.
						overlapped = IsOverlapping(new RectangleF(position, indexedBlock.Size)) || overlapped && isNotLinkedMultiple;

						if (isNotLinkedMultiple)
						{
							bool isFirstInColumn = colBottom == colTop;
							// An overlapping parameter block moves down to a fresh band below
							// everything placed.
							colBottom = overlapped ? mTopUsed + mVerticalMargin : colBottom;
							// Input blocks stack from the right edge of the previous input in this
							// cell, or from colLeft for the first one; output blocks use
							// existingColLeft.
							var currDivCol = blkIndexed.IsInputParam ? prevInputRight != 0f ? prevInputRight : colLeft : existingColLeft;
							var paramBlockRight = existingColLeft + mHorizontalMargin + indexedBlock.Width;
							if (blkIndexed.IsInputParam && paramBlockRight > currDivCol)
							{
								// Staggered diagonally: with existingColLeft 100, margin 20 and
								// offset 2, x is 140.
								indexedBlock.Location = new PointF(existingColLeft + mHorizontalMargin + offset * PARAM_BLOCK_OFFSET, colBottom);
							}
							else
							{
								indexedBlock.Location = ProcessParameterBlocks(blkIndexed, currDivCol, indexedBlock.Width, colBottom, offset, isFirstInColumn);
							}
						}
						else
						{
							if (overlapped)
							{
								// An overlapping normal block restarts at the left edge below
								// everything placed; with margin 20 and width 80, x is 40 and
								// colLeft becomes 120 for the rest of the cell.
								var left = mIsProcessingEntryPointFlow ? mEntryPointPos.X : mHorizontalMargin;
								existingColLeft = left;
								position = new PointF(left + mHorizontalMargin, mTopUsed + mVerticalMargin);
								colLeft = position.X + indexedBlock.Width;
							}
							indexedBlock.Location = position;
						}

						colBottom = indexedBlock.Bottom + mVerticalMargin;
						colLeft = Math.Max(colLeft, indexedBlock.Right);

						// Equals the block's Bottom; it only ever grows, so the next row clears
						// this block.
						mTopUsed = Math.Max(mTopUsed, indexedBlock.Top + indexedBlock.Height);

						prevInputRight = indexedBlock.Right;
						mProcessedBlocks.Add(indexedBlock);
						offset++;
					}
				}
			}
			// Empties the grid so the next root starts fresh.
			mIndexedBlocks.Clear();
		}

		/// <summary>
		/// Each entry flow starts below the previous one plus one extra margin.
		/// </summary>
		private void ArrangeEntryPoints()
		{
			mIsProcessingEntryPointFlow = true;
			mLeftUsed = mEntryPointPos.X;
			mTopUsed = mEntryPointPos.Y;
			mAutomationDesignerControl.Document.OfType<EntryPointBlock>().ForEach(b =>
			{
				ProcessBlock(b);
				mTopUsed += mVerticalMargin; //Extra Top Margin for next Entrypoint
			});
			mIsProcessingEntryPointFlow = false;
		}

		/// <summary>
		/// Exit labels go in top order from the configured exit position; afterwards the origin
		/// returns to the margins, so later overlap avoidance depends on mProcessedBlocks.
		/// </summary>
		private void ArrangeExitPoints()
		{
			mLeftUsed = mExitPointPos.X;
			mTopUsed = mExitPointPos.Y;
			mAutomationDesignerControl.Document.OfType<LabelBlock>()
					.Where(b => EXIT.EqualsIgnoreCase(b.LabelHost.DisplayName)).OrderBy(b => b.Top).ForEach(ProcessBlock);
			mLeftUsed = mHorizontalMargin;
			mTopUsed = mVerticalMargin;
		}

		private bool IsOverlapping(RectangleF bounds)
		{
			// RectangleF is a struct, so only the local copy grows: a 100x40 block with margins 20
			// and 10 is tested as 120x50.
			bounds.Width += mHorizontalMargin;
			bounds.Height += mVerticalMargin;
			return mProcessedBlocks.Any(obj => obj.Bounds.IntersectsWith(bounds));
		}

		private bool HasDestinationExecutionLinks(Northwoods.Go.GoNode node)
		{
			return DestinationExecutionLinks(node).Any();
		}

		private IEnumerable<AutomationLink> DestinationExecutionLinks(Northwoods.Go.GoNode node)
		{
			return node.DestinationLinks.Cast<AutomationLink>().Where(sl => sl.IsExecutionLink);
		}

		private IEnumerable<AutomationLink> SourceExecutionLinks(Northwoods.Go.GoNode node)
		{
			return node.SourceLinks.Cast<AutomationLink>().Where(sl => sl.IsExecutionLink);
		}

		/// <summary>
		/// Link ends are ports, so ParentNode gives the owning block. Only blocks with no outgoing
		/// execution link, which makes them pure data providers, are kept; a non-GoNode gives null.
		/// </summary>
		private IEnumerable<Northwoods.Go.GoObject> FromNodes(Northwoods.Go.GoObject node)
		{
			var currentNode = node as Northwoods.Go.GoNode;
			if (!(node is Northwoods.Go.GoNode))
			{
				return null;
			}
			return currentNode.SourceLinks.Cast<AutomationLink>()
												 .Where(sl => sl.FromNode is Northwoods.Go.GoNode)
												 .Select(sl => (sl.FromNode as Northwoods.Go.GoNode)?.ParentNode)
												 .Where(parentNode => parentNode is Northwoods.Go.GoNode node1 && HasDestinationExecutionLinks(node1) == false);
		}

		/// <summary>
		/// The first source block over any kind of link; used only for vertical alignment.
		/// </summary>
		private Northwoods.Go.GoObject FromNode(Northwoods.Go.GoObject node)
		{
			var currentNode = node as Northwoods.Go.GoNode;
			if (!(node is Northwoods.Go.GoNode))
			{
				return null;
			}
			return currentNode.SourceLinks.Cast<AutomationLink>()
												 .Where(sl => sl.FromNode is Northwoods.Go.GoNode)
												 .Select(sl => (sl.FromNode as Northwoods.Go.GoNode)?.ParentNode)
												 .FirstOrDefault();
		}

		/// <summary>
		/// The first source block that has any outgoing execution link; used to detect a
		/// predecessor that is an EntryPointBlock.
		/// </summary>
		private Northwoods.Go.GoObject FromExecutionNode(Northwoods.Go.GoObject node)
		{
			var currNode = node as Northwoods.Go.GoNode;
			if (!(node is Northwoods.Go.GoNode))
			{
				return null;
			}
			return currNode.SourceLinks.Cast<AutomationLink>().Where
				(sl => sl.FromNode is Northwoods.Go.GoNode)
				.Select(sl => (sl.FromNode as Northwoods.Go.GoNode)?.ParentNode)
				.Where(parentNode => parentNode is Northwoods.Go.GoNode node1 && HasDestinationExecutionLinks(node1))
				.FirstOrDefault();
		}

		/// <summary>
		/// Target blocks over execution links only; null for a non-GoNode.
		/// </summary>
		private IEnumerable<Northwoods.Go.GoObject> ToExecutionNodes(Northwoods.Go.GoObject node)
		{
			var currNode = node as Northwoods.Go.GoNode;
			if (!(node is Northwoods.Go.GoNode))
			{
				return null;
			}
			return currNode.DestinationLinks.Cast<AutomationLink>().Where
				(sl => sl.ExecutionLink && sl.ToNode is Northwoods.Go.GoNode)
				.Select(sl => (sl.ToNode as Northwoods.Go.GoNode)?.ParentNode)
				.Where(parentNode => parentNode is Northwoods.Go.GoNode);
		}

		/// <summary>
		/// Target blocks over data (non-execution) links only; null for a non-GoNode.
		/// </summary>
		private IEnumerable<Northwoods.Go.GoObject> ToDataNodes(Northwoods.Go.GoObject node)
		{
			var currNode = node as Northwoods.Go.GoNode;
			if (!(node is Northwoods.Go.GoNode))
			{
				return null;
			}
			return currNode.DestinationLinks.Cast<AutomationLink>().Where
				(sl => !sl.ExecutionLink && sl.ToNode is Northwoods.Go.GoNode)
				.Select(sl => (sl.ToNode as Northwoods.Go.GoNode)?.ParentNode)
				.Where(parentNode => parentNode is Northwoods.Go.GoNode);
		}

		private bool IsDisconnected(Northwoods.Go.GoNode node)
		{
			// True only when the node has no links in either direction.
			return !node.SourceLinks.Any() && !node.DestinationLinks.Any();
		}

		/// <summary>
		/// Processes Parameter blocks
		/// </summary>
		/// <param name="indexedBlock">Current indexed block</param>
		/// <param name="colLeft">Left position for the current block</param>
		/// <param name="width">Width of the current block</param>
		/// <param name="colBottom">Bottom position for the current block</param>
		/// <param name="offset">offset</param>
		/// <param name="isFirstInColumn">Is it first block in the row/col</param>
		/// <returns>retruns point for the current block</returns>
		private PointF ProcessParameterBlocks(IndexedBlock indexedBlock, float colLeft, float width, float colBottom, int offset, bool isFirstInColumn)
		{
			// The first block in a cell is shifted right by the margin and down by 30.
			if (isFirstInColumn)
			{
				colLeft += mHorizontalMargin;
				colBottom += 30;
			}
			else if (indexedBlock.IsInputParam)
			{
				// Ends the input block 10 past currDivCol: with currDivCol 200 and width 80, x is
				// 130.
				colLeft += PARAM_BLOCK_OFFSET - width;
			}
			else
			{
				// Outputs step right per block: colLeft 100, margin 20 and offset 3 give 150.
				colLeft += mHorizontalMargin + offset * PARAM_BLOCK_OFFSET;
			}
			return new PointF(colLeft, colBottom);
		}

		/// <summary>
		/// Finds the next available location available in the current column.
		/// </summary>
		/// <param name="currentGoObject">current Go block</param>
		/// <param name="colBottom">bottom position for the block</param>
		/// <param name="existingColLeft">left margin</param>
		/// <param name="colIndex">Column index</param>
		private PointF GetNextBlockPosition(Northwoods.Go.GoObject currentGoObject, float colBottom, float existingColLeft, int colIndex)
		{
			var prevColRight = 0f;
			var blockOffset = 10;
			foreach (var blockInPreviousCol in mIndexedBlocks.GetBlocksInColumn(colIndex - 1))
			{
				// Example: colBottom 100, height 40 and margin 20 count a neighbour whose bottom
				// is at least 90 and whose top is below 160.
				var isWithInBlockArea = blockInPreviousCol.Bottom + blockOffset >= colBottom && blockInPreviousCol.Top < colBottom + currentGoObject?.Height + mVerticalMargin;
				// Comments count only by vertical position, because they have no data links.
				if (blockInPreviousCol is CommentBlock)
				{
					if (isWithInBlockArea)
						prevColRight = Math.Max(prevColRight, blockInPreviousCol.Right);
					continue;
				}

				var sourceBlocks = ToDataNodes(blockInPreviousCol);
				if (sourceBlocks.Contains(currentGoObject))
				{
					prevColRight = Math.Max(prevColRight, blockInPreviousCol.Right);
				}
				else if (isWithInBlockArea)
				{
					prevColRight = Math.Max(prevColRight, blockInPreviousCol.Right);
				}
			}

			// 0 means no neighbour counted, so the cell's left edge is used instead.
			prevColRight = prevColRight == 0 ? existingColLeft : prevColRight;
			var preferredPosition = new PointF(prevColRight + mHorizontalMargin, colBottom);
			return IsOverlapping(new RectangleF(preferredPosition, currentGoObject.Size)) ? new PointF(mHorizontalMargin + prevColRight, colBottom) : preferredPosition;
		}

		/// <summary>
		/// One grid assignment. It is a class, so changes made through TryFind update the stored
		/// entry.
		/// </summary>
		class IndexedBlock
		{
			public Northwoods.Go.GoObject Block { get; set; }
			public int ColIndex { get; set; }
			public int RowIndex { get; set; }
			public bool IsInputParam { get; set; }
			public bool IsOutputParam { get; set; }
		}

		/// <summary>
		/// Lookups are linear scans that match blocks with Equals; insertion order is kept, so
		/// blocks in one cell are placed in the order they were indexed.
		/// </summary>
		class IndexedBlockCollection : Collection<IndexedBlock>
		{
			public IEnumerable<int> DistinctRows => Items.Select(item => item.RowIndex).Distinct().OrderBy(index => index);

			public void Add(Northwoods.Go.GoObject goObject, int colIndex, int rowIndex, bool isInputParam = false, bool isOutParam = false)
			{
				Items.Add(new IndexedBlock() { Block = goObject, RowIndex = rowIndex, ColIndex = colIndex, IsInputParam = isInputParam, IsOutputParam = isOutParam });
			}

			public bool Contains(Northwoods.Go.GoObject goObject)
			{
				return Items.Any(item => item.Block.Equals(goObject));
			}

			public bool TryFind(Northwoods.Go.GoObject goObject, out IndexedBlock indexedBlock)
			{
				indexedBlock = Items.FirstOrDefault(item => item.Block.Equals(goObject));
				return indexedBlock != null;
			}

			public IEnumerable<int> GetDistinctCols(int rowIndex)
			{
				return Items.Where(b => b.RowIndex.Equals(rowIndex)).Select(b => b.ColIndex).Distinct().OrderBy(index => index);
			}

			public IEnumerable<Northwoods.Go.GoObject> GetBlocks(int rowIndex, int colIndex)
			{
				return Items.Where(b => b.ColIndex.Equals(colIndex) && b.RowIndex.Equals(rowIndex)).Select(b => b.Block);
			}

			public IEnumerable<Northwoods.Go.GoObject> GetBlocksInColumn(int colIndex)
			{
				return Items.Where(b => b.ColIndex.Equals(colIndex)).Select(b => b.Block);
			}
		}
		#endregion Helper Methods
	}
}
