/*
 * Finds, for every child of a container, the nearest left, right, top and bottom neighbour, and
 * builds four relative position indices, then stores both on the container's ghost. Child
 * rectangles come from frameworkServices. Gaps and alignment are bounded by the tolerances of the
 * Neighbors technique config, which default to 50. When a previous call left indices, they are
 * copied, cleared and refilled, and the old and new sets are compared to mark the children Static
 * or Dynamic.
 */
namespace Torrovio.Xray.DotNet;

using System.Collections.Generic;

// Defines the logical area for each control
// Then using that logic, for each control, determines child controls
// that lie in the each logical areas based on defined criteria.

/// <summary>
/// Static class containing methods for getting the neighbors of a control.
/// </summary>
public static class ContainerAttributes
{
    /// <summary>
    /// Calculates the children attributes of a given parent.
    /// </summary>
    /// <param name="frameworkServices">The framework services.</param>
    /// <param name="containerInstance">The control to examine.</param>
    /// <param name="containerGhost">The ghost related to the control.</param>
    /// <returns>Returns true if calculations were successful, otherwise false.</returns>
    public static bool GetChildrenAttributes(IFrameworkServices frameworkServices, object containerInstance, Ghost containerGhost)
    {
        string mn = "ContainerAttributes.GetChildrenAttributes";

        // A null instance returns false before the ghost is read; every other path returns true.
        if (containerInstance == null)
        {
            return false;
        }

        Log.Verbose($"{mn}: Calculating for ({containerInstance}).");

        // Ensure we have the correct storage...
        Neighbors containerTopology = containerGhost.Neighbors;

        // A new Neighbors is used when the ghost has none; it is written back to the ghost at the
        // end either way.
        if (containerTopology == null)
        {
            containerTopology = new Neighbors();
        }

        containerTopology.Clear();

        List<RelativePositionIndices> otherIndices = new ();

        List<RelativePositionIndices> relPosIndices = containerGhost.RelativePositionIndices;
        ContainerChildBehavior ccb = containerGhost.ContainerChildBehavior;

        // On a first call, four empty index sets are made in the order left, right, top, bottom,
        // and behaviour starts as Static. otherIndices stays empty, which skips the comparison
        // later.
        if (relPosIndices == null)
        {
            relPosIndices = new List<RelativePositionIndices>();

            // From the Left
            relPosIndices.Insert(0, new RelativePositionIndices());

            // From the Right
            relPosIndices.Insert(1, new RelativePositionIndices());

            // From the Top
            relPosIndices.Insert(2, new RelativePositionIndices());

            // From the Bottom
            relPosIndices.Insert(3, new RelativePositionIndices());

            ccb = ContainerChildBehavior.Static;
        }
        else
        {
            // From the Existing
            otherIndices.Insert(0, new RelativePositionIndices(relPosIndices[0]));
            // The copies are taken before the originals are cleared because the same index objects
            // are refilled below and then compared with these copies. This branch needs at least
            // four existing entries.
            otherIndices.Insert(1, new RelativePositionIndices(relPosIndices[1]));
            otherIndices.Insert(2, new RelativePositionIndices(relPosIndices[2]));
            otherIndices.Insert(3, new RelativePositionIndices(relPosIndices[3]));

            // Now, clear them out
            relPosIndices[0].Clear();
            relPosIndices[1].Clear();
            relPosIndices[2].Clear();
            relPosIndices[3].Clear();
        }

        // These defaults stay in force when no framework config or Neighbors technique entry
        // matches.
        int x_tolerance = 50;
        int y_tolerance = 50;

        // Get tolerance XML config values
        XrayFramework frameworkConfig = XrayConfig.Frameworks.Find(framework => framework.Name.Equals(frameworkServices.FrameworkName));

        if (frameworkConfig != null)
        {
            NeighborsTechniqueConfig techniqueConfig = frameworkConfig.Techniques.Find(technique => technique.Name.Equals("Neighbors")) as NeighborsTechniqueConfig;

            if (techniqueConfig != null)
            {
                x_tolerance = techniqueConfig.X_Tolerance;
                y_tolerance = techniqueConfig.Y_Tolerance;
            }
        }

        int visibleChildrenCounts;
        int depth;
        // visibleChildrenCounts and depth from the service act as multipliers and offsets in the
        // four index formulas below.
        Dictionary<object, ControlRect> childRects = frameworkServices.GetChildRects(containerInstance, out visibleChildrenCounts, out depth);

        foreach (KeyValuePair<object, ControlRect> childRect in childRects)
        {
            object child = childRect.Key;
            ControlRect rect = childRect.Value;

            int relativePosition;

            // From the Left
            relativePosition = rect.X + (rect.Y * visibleChildrenCounts);
            // Example: X 10, Y 2, visibleChildrenCounts 5 and depth 100 give 10 + 2×5 = 20 for the
            // left index.
            relPosIndices[0].AddInstance(relativePosition, child);

            // From the Right
            relativePosition = (visibleChildrenCounts * depth) - relativePosition;
            // Mirrors the left value: 5×100 − 20 = 480 in the same example.
            relPosIndices[1].AddInstance(relativePosition, child);

            // From the Top
            relativePosition = rect.Y + ((visibleChildrenCounts - rect.X) * depth);
            // In the same example this gives 2 + (5 − 10)×100 = −498, so values can be negative.
            relPosIndices[2].AddInstance(relativePosition, child);

            // From the Bottom
            relativePosition = (visibleChildrenCounts * depth) - relativePosition;
            // Mirrors the top value: 500 − (−498) = 998.
            relPosIndices[3].AddInstance(relativePosition, child);

            // Directions
            object left = null;
            object right = null;
            object top = null;
            object bottom = null;

            // Initialize to their current tolerances...
            int leftGap = x_tolerance;
            // Gaps start at the tolerance, so only a neighbour closer than that can be taken. Gap
            // limits use the x tolerance for left and right, and the alignment limits below use
            // the y tolerance for them.
            int rightGap = x_tolerance;
            int topGap = y_tolerance;
            int bottomGap = y_tolerance;

            // Alignment limits cross the axes: left and right use the y tolerance for centre
            // offset, top and bottom use the x tolerance.
            int leftAlign = y_tolerance;
            int rightAlign = y_tolerance;
            int topAlign = x_tolerance;
            int bottomAlign = x_tolerance;

            // Find nearest neighbor...

            // 1) foreach other child get top, left, right, bottom neighbors...
            foreach (KeyValuePair<object, ControlRect> childRectOther in childRects)
            {
                // The child itself is skipped by reference comparison of the instance keys.
                if (childRectOther.Key == child)
                {
                    continue;
                }

                object otherInstance = childRectOther.Key;
                ControlRect otherRect = childRectOther.Value;

                // xMid holds the vertical centre (Top plus half Height) and yMid the horizontal
                // centre; left and right candidates are aligned on xMid, top and bottom candidates
                // on yMid.
                int xMid = rect.Top + (rect.Height / 2);
                int yMid = rect.Left + (rect.Width / 2);

                int xMidOther = otherRect.Top + (otherRect.Height / 2);
                int yMidOther = otherRect.Left + (otherRect.Width / 2);

                // Should check horizonal AND vertical overlap for left and right to simplify algorithm...
                if (otherRect.Bottom >= rect.Top && otherRect.Top <= rect.Bottom)
                {
                    // Only rectangles overlapping rect vertically reach here as left or right
                    // candidates. The else-if below takes horizontally overlapping ones for top or
                    // bottom, so a rectangle overlapping both ways is never a top or bottom
                    // candidate.
                    if (otherRect.Right <= rect.Left)
                    {
                        if ((rect.Left - otherRect.Right) < (leftGap))
                        {
                            // A candidate wins only if its gap and its centre offset both beat the
                            // current best. Example: with tolerance 50, gap 10 and offset 5 set
                            // leftGap 10 and leftAlign 5, and a later candidate with gap 4 and
                            // offset 8 is rejected.
                            if (System.Math.Abs(xMid - xMidOther) < leftAlign)
                            {
                                leftAlign = System.Math.Abs(xMid - xMidOther);
                                leftGap = (rect.Left - otherRect.Right);
                                left = otherInstance;
                            }
                        }
                    }
                    else if ((otherRect.Left >= rect.Right) && (otherRect.Left - rect.Right) < rightGap)
                    {
                        if (System.Math.Abs(xMid - xMidOther) < rightAlign)
                        {
                            rightAlign = System.Math.Abs(xMid - xMidOther);
                            rightGap = (otherRect.Left - rect.Right);
                            right = otherInstance;
                        }
                    }
                }
                else if (otherRect.Right >= rect.Left && otherRect.Left <= rect.Right)
                {
                    if (otherRect.Bottom <= rect.Top)
                    {
                        if ((rect.Top - otherRect.Bottom) < (topGap))
                        {
                            if (System.Math.Abs(yMid - yMidOther) < topAlign)
                            {
                                topAlign = System.Math.Abs(yMid - yMidOther);
                                topGap = (rect.Top - otherRect.Bottom);
                                top = otherInstance;
                            }
                        }
                    }
                    else if ((otherRect.Top >= rect.Bottom) && (otherRect.Top - rect.Bottom) < bottomGap)
                    {
                        // Down
                        if (System.Math.Abs(yMid - yMidOther) < bottomAlign)
                        {
                            bottomAlign = System.Math.Abs(yMid - yMidOther);
                            bottomGap = (otherRect.Top - rect.Bottom);
                            bottom = otherInstance;
                        }
                    }
                }
            } // End of foreach

            // 2) Store the neighbors of the child.
            List<object> aryRegionContainers = new ();

            // The order left, right, top, bottom is fixed, with null where no neighbour was found.
            aryRegionContainers.Insert(0, left);
            aryRegionContainers.Insert(1, right);
            aryRegionContainers.Insert(2, top);
            aryRegionContainers.Insert(3, bottom);

            // Neighbours are keyed by child instance, replacing the contents cleared earlier.
            containerTopology.Add(child, aryRegionContainers);
        }

        // Check the Child Behaviour
        if (otherIndices.Count > 0)
        {
            // Behaviour is Static only if all four index sets equal those from the previous call;
            // any difference makes it Dynamic.
            bool isIdentical = true;

            if (!otherIndices[0].Equals(relPosIndices[0]))
            {
                isIdentical = false;
            }

            if (!otherIndices[1].Equals(relPosIndices[1]))
            {
                isIdentical = false;
            }

            if (!otherIndices[2].Equals(relPosIndices[2]))
            {
                isIdentical = false;
            }

            if (!otherIndices[3].Equals(relPosIndices[3]))
            {
                isIdentical = false;
            }

            if (isIdentical)
            {
                ccb = ContainerChildBehavior.Static;
            }
            else
            {
                ccb = ContainerChildBehavior.Dynamic;
            }
        }

        // All three results are written back together, so the next call compares against these
        // indices.
        containerGhost.Neighbors = containerTopology;
        containerGhost.RelativePositionIndices = relPosIndices;
        containerGhost.ContainerChildBehavior = ccb;

        Log.Info(mn + ": Complete.");
        return true;
    }
}
