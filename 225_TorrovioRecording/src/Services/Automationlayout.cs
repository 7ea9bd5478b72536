/*
 * Places each newly generated primary block, with its input and output data blocks, on the
 * automation designer canvas from left to right in rows. PositionNewBlocks is the entry point. It
 * calls Layout, which stacks the inputs to the left of the primary and the outputs to the right,
 * both below it, and then slides the whole group clear of the previous group. If the group then
 * extends past the row width, it is moved to a new row and the execution link is rerouted. The
 * caller carries rightmostX, lowestY and lastChildBounds across calls by ref, so blocks must be
 * positioned in execution order, each call receiving the values left by the previous one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;

namespace Torrovio.Recording.Services
{
  [ExcludeFromCodeCoverage]
  class AutomationLayout
  {
    /// <summary>
    /// Minimum horizontal gap between neighbouring groups; it is also the left margin a row starts
    /// at after a break.
    /// </summary>
    public const int BLOCK_MIN_GAP = 60;
    /// <summary>
    /// Vertical spacing between stacked data blocks; a row break leaves twice this below the lowest
    /// point reached so far.
    /// </summary>
    public const int BLOCK_VERTICAL_GAP = 40;
    public const int OFFSCREEN_X = 10000;
    public const int OFFSCREEN_Y = 10000;
    /// <summary>
    /// Floor for the row width, so a designer view narrower than 600 still gets 600-wide rows.
    /// </summary>
    const int MIN_ROW_WIDTH = 600;
    /// <summary>
    /// Horizontal distance between a primary block and its input column on the left or output
    /// column on the right.
    /// </summary>
    public const int DATA_BLOCK_OFFSET = 20;
    public const string THIS_PROPERTY = "This";

    /// <summary>
    /// rightmostX and lowestY are the running extents of the layout, and lastChildBounds is the box
    /// around the previous group's data blocks (Empty when it had none); on return all three
    /// describe the group just placed. Pass a null lastBlock for the first block.
    /// </summary>
    public void PositionNewBlocks(IConnectionBlock lastBlock, IConnectionBlock newBlock, List<IConnectionBlock> inputBlocks, List<IConnectionBlock> outputBlocks, AutomationGenerator.GenerationInfo generationInfo, ref float rightmostX, ref float lowestY, ref RectangleF lastChildBounds)
    {
      bool rowBreak = false;

      float newMostRight;

      // Layout keeps the block's own Top when there is no previous block, so this is where the
      // first row's top comes from.
      if (lastBlock == null)
      {
        newBlock.Left = rightmostX;
        newBlock.Top = lowestY;
      }

      Layout(lastBlock, newBlock, inputBlocks, outputBlocks, ref lastChildBounds);

      newMostRight = GetMostRight(newBlock, lastChildBounds);
      // For example, a view width of 450 gives a chart width of 600, and a view width of 900 gives
      // 900.
      var chartWidth = generationInfo.AutomationDesignerWindow.ViewWidth > MIN_ROW_WIDTH ? generationInfo.AutomationDesignerWindow.ViewWidth : MIN_ROW_WIDTH;

      // Row break: for example, with lowestY at 300 the primary's top moves to 380, and the group
      // shifts so its leftmost edge, whether the primary's or a child's, lands at x 60.
      if (newMostRight > chartWidth)
      {
        float newMostLeft = GetMostLeft(newBlock, lastChildBounds);
        float xOffset;
        float yOffset;

        xOffset = BLOCK_MIN_GAP - newMostLeft;
        // Children move by the same offsets as the primary, so their positions relative to it are
        // kept.
        yOffset = (lowestY + AutomationLayout.BLOCK_VERTICAL_GAP + AutomationLayout.BLOCK_VERTICAL_GAP) - newBlock.Top;
        // The returned rectangle covers only the children, matching what lastChildBounds means
        // elsewhere.
        lastChildBounds = ShiftBlocks(newBlock, inputBlocks, outputBlocks, xOffset, yOffset);
        // lowestY is replaced rather than maxed because the new row is below everything before it;
        // rightmostX is left as the previous row's right edge for RedrawLink below.
        lowestY = GetLowest(newBlock, lastChildBounds);

        rowBreak = true;
      }
      else
      {
        // On the same row lowestY only grows, so it tracks the deepest block of any group in the
        // row.
        var lowest = GetLowest(newBlock, lastChildBounds);
        if (lowest > lowestY)
        {
          lowestY = lowest;
        }

        rightmostX = GetMostRight(newBlock, lastChildBounds);
      }

      if (lastBlock != null)
      {
        var link = generationInfo.BlockCreator.CreateExecutionLink(lastBlock, newBlock);

        if (rowBreak)
        {
          // With the new top at lowestY + 80, this puts the link's horizontal leg at lowestY + 40,
          // midway through the gap between the rows.
          float redrawY = newBlock.Top - BLOCK_VERTICAL_GAP;
          RedrawLink(link, redrawY, rightmostX);
        }

      }
      else // if we're moving a block with children into the leftmost spot in the pane, make sure that we're not sticking out over the edge of the pane
      {
        // For example, inputs whose left edge is at 20 cause the whole group to move right by 40,
        // so the inputs start at 60.
        if (inputBlocks.Count > 0 && lastChildBounds.Left < BLOCK_MIN_GAP)
        {
          float input_xOffset;

          input_xOffset = BLOCK_MIN_GAP - lastChildBounds.Left;
          lastChildBounds = ShiftBlocks(newBlock, inputBlocks, outputBlocks, input_xOffset, 0);
        }

      }

    }

    /// <summary>
    /// Replaces the link's path with six points: the start point, then right to 15 past the
    /// previous row's right edge, down to y, left to 15 short of the end point's X, down to the end
    /// point's Y, and finally the end point. A null link is ignored, and a link with fewer than two
    /// points throws.
    /// </summary>
    private void RedrawLink(IAutomationLink link, float y, float previousRowRight)
    {
      List<PointF> newLinkPoints;
      PointF endPoint;
      PointF lastPoint;

      if (link == null)
        return;

      if (link.LinkPoints.Length < 2)
      {
        throw new ApplicationException("AutomationLink should have at least 2 link points");
      }

      endPoint = link.LinkPoints[0];
      lastPoint = link.LinkPoints[link.LinkPoints.Length - 1];
      newLinkPoints = new List<PointF>(6);

      newLinkPoints.Add(endPoint);

      var newPoint = new PointF(previousRowRight + 15, endPoint.Y);
      newLinkPoints.Add(newPoint);

      newPoint = new PointF(newPoint.X, y);
      newLinkPoints.Add(newPoint);

      newPoint = new PointF(lastPoint.X - 15, newPoint.Y);
      newLinkPoints.Add(newPoint);

      newPoint = new PointF(newPoint.X, lastPoint.Y);
      newLinkPoints.Add(newPoint);

      newLinkPoints.Add(lastPoint);

      link.SetPoints(newLinkPoints.ToArray());

    }

    /// <summary>
    /// An Empty childBounds means the group has no data blocks, so the primary alone decides the
    /// edge; the same holds for GetMostRight and GetLowest.
    /// </summary>
    private float GetMostLeft(IConnectionBlock primaryBlock, RectangleF childBounds)
    {
      if (childBounds == RectangleF.Empty)
        return primaryBlock.Left;
      else if (primaryBlock.Left < childBounds.Left)
        return primaryBlock.Left;
      else
        return childBounds.Left;
    }

    private float GetMostRight(IConnectionBlock primaryBlock, RectangleF childBounds)
    {
      if (childBounds == RectangleF.Empty)
        return primaryBlock.Right;
      else if (primaryBlock.Right > childBounds.Right)
        return primaryBlock.Right;
      else
        return childBounds.Right;
    }

    private float GetLowest(IConnectionBlock primaryBlock, RectangleF childBounds)
    {
      if (childBounds == RectangleF.Empty)
        return primaryBlock.Bottom;
      else if (primaryBlock.Bottom > childBounds.Bottom)
        return primaryBlock.Bottom;
      else
        return childBounds.Bottom;
    }

    private void ShiftBlock(IConnectionBlock block, float xOffset, float yOffset)
    {
      block.Left += xOffset;
      block.Top += yOffset;
    }

    private void ShiftBlocks(List<IConnectionBlock> blocks, float xOffset, float yOffset)
    {
      foreach (var block in blocks)
      {
        ShiftBlock(block, xOffset, yOffset);
      }
    }

    /// <summary>
    /// Moves the primary and all of its children by the same offset, then rebuilds the bounds from
    /// the children only; the result is Empty when there are none.
    /// </summary>
    private RectangleF ShiftBlocks(IConnectionBlock primaryBlock, List<IConnectionBlock> inputBlocks, List<IConnectionBlock> outputBlocks, float xOffset, float yOffset)
    {
      RectangleF bounds = RectangleF.Empty;

      ShiftBlock(primaryBlock, xOffset, yOffset);
      ShiftBlocks(inputBlocks, xOffset, yOffset);
      ShiftBlocks(outputBlocks, xOffset, yOffset);

      bounds = ExpandBounds(bounds, inputBlocks);
      bounds = ExpandBounds(bounds, outputBlocks);

      return bounds;
    }

    /// <summary>
    /// Inputs are stacked starting below the primary's bottom, each one BLOCK_VERTICAL_GAP below
    /// the one before, with their right edges DATA_BLOCK_OFFSET left of the primary; outputs are
    /// stacked the same way on the right. The whole group is then slid horizontally by GetXOffset,
    /// and lastChildBounds is rebuilt from the moved children.
    /// </summary>
    private void Layout(IConnectionBlock lastPrimaryBlock, IConnectionBlock newPrimaryBlock, IList<IConnectionBlock> inputBlocks,
                          List<IConnectionBlock> outputBlocks, ref RectangleF lastChildBounds)
    {
      float leftMostInputX;
      float xOffset;

      if (newPrimaryBlock == null)
        throw new ArgumentNullException("newPrimaryBlock");

      // Aligns every primary in a row to the previous primary's top; the first block keeps its own
      // top.
      newPrimaryBlock.Top = lastPrimaryBlock != null ? lastPrimaryBlock.Top : newPrimaryBlock.Top;

      // Tracks the leftmost edge of the primary and its inputs, so GetXOffset can keep the new
      // inputs clear of the previous group's children.
      leftMostInputX = newPrimaryBlock.Left;
      if (inputBlocks != null && inputBlocks.Count > 0)
      {
        var lastBottom = newPrimaryBlock.Bottom;

        foreach (var inputBlock in inputBlocks)
        {
          // For example, with the primary's Left at 500 and Bottom at 140, the first input gets
          // Right 480 and Top 180, and the next input starts 40 below that one's bottom.
          inputBlock.Right = newPrimaryBlock.Left - DATA_BLOCK_OFFSET;
          inputBlock.Top = lastBottom + BLOCK_VERTICAL_GAP;
          lastBottom = inputBlock.Bottom;

          if (inputBlock.Left < leftMostInputX)
            leftMostInputX = inputBlock.Left;
        }
      }

      if (outputBlocks !=null && outputBlocks.Count > 0)
      {
        var lastBottom = newPrimaryBlock.Bottom;

        foreach (var outputBlock in outputBlocks)
        {
          outputBlock.Left = newPrimaryBlock.Right + DATA_BLOCK_OFFSET;
          outputBlock.Top = lastBottom + BLOCK_VERTICAL_GAP;
          lastBottom = outputBlock.Bottom;
        }
      }

      // The children were placed relative to the unshifted primary, so one offset moves the whole
      // group together.
      xOffset = GetXOffset(lastPrimaryBlock, lastChildBounds, newPrimaryBlock.Left, leftMostInputX);

      newPrimaryBlock.Left += xOffset;
      // Reset so the bounds cover only this group's children, not earlier ones.
      lastChildBounds = RectangleF.Empty;

      foreach (IConnectionBlock inputBlock in inputBlocks)
      {
        inputBlock.Left += xOffset;
        lastChildBounds = ExpandBounds(lastChildBounds, inputBlock);
      }

      foreach (IConnectionBlock outputBlock in outputBlocks)
      {
        outputBlock.Left += xOffset;
        lastChildBounds = ExpandBounds(lastChildBounds, outputBlock);
      }
    }

    /// <summary>
    /// Empty means no block has been added yet, so the first block's own bounds start the union.
    /// </summary>
    private RectangleF ExpandBounds(RectangleF bounds, IConnectionBlock block)
    {
      if (bounds == RectangleF.Empty)
      {
        return block.Bounds;
      }
      else
      {
        float left = (block.Left < bounds.Left) ? block.Left : bounds.Left;
        float top = (block.Top < bounds.Top) ? block.Top : bounds.Top;
        float right = (block.Right > bounds.Right) ? block.Right : bounds.Right;
        float bottom = (block.Bottom > bounds.Bottom) ? block.Bottom : bounds.Bottom;

        return new RectangleF(left, top, right - left, bottom - top);
      }
    }
    private RectangleF ExpandBounds(RectangleF bounds, List<IConnectionBlock> blocks)
    {
      foreach (var block in blocks)
      {
        bounds = ExpandBounds(bounds, block);
      }

      return bounds;
    }

    /// <summary>
    /// Returns the larger of two offsets. One puts the new primary 60 right of the previous primary
    /// (or at x 60 when there is none); the other puts the group's leftmost edge 60 right of the
    /// previous children. For example, with the previous primary's right at 300, the previous
    /// children's right at 420, the new primary's left at 0 and its leftmost input at -150, the
    /// offsets are 360 and 630, so 630 is used.
    /// </summary>
    private float GetXOffset(IConnectionBlock lastPrimaryBlock, RectangleF lastChildBounds, float newPrimaryLeft, float newLeftmostChildX)
    {
      float lastPrimaryRight = lastPrimaryBlock == null ? 0 : lastPrimaryBlock.Right;
      float primaryXOffset = lastPrimaryRight + AutomationLayout.BLOCK_MIN_GAP - newPrimaryLeft;

      if (lastChildBounds == RectangleF.Empty)
      {
        return primaryXOffset;
      }
      else
      {
        float childXOffset = lastChildBounds.Right + AutomationLayout.BLOCK_MIN_GAP - newLeftmostChildX;

        if (primaryXOffset > childXOffset)
          return primaryXOffset;
        else
          return childXOffset;
      }
    }
  }
}
