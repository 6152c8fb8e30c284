/*
 * Pins a DynamicDataDisplay plotter's visible area to fixed axis ranges. Whenever the viewport
 * proposes a new visible rectangle, Apply overwrites X and width from XRange and Y and height from
 * YRange, and leaves an axis free when its range is null.
 */
using System;

using System.Windows;

using Microsoft.Research.DynamicDataDisplay.Common;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

using Microsoft.Research.DynamicDataDisplay;
namespace MCTRAN.Pages
{
    ///<summary>
    ///Represent restriction of the X and/or Y axes of chart plotter
    ///</summary>
    public class ViewportAxesRangeRestriction : IViewportRestriction
    {
        public DisplayRange XRange;
        public DisplayRange YRange;

        #region IViewportRestriction Members

        /// <summary>
        /// The size is End minus Start, so the range 2..10 gives X 2 and width 8. An End below
        /// Start gives a negative size, which the WPF Rect setter rejects with an exception.
        /// </summary>
        public Rect Apply(Rect oldVisible, Rect newVisible, Viewport2D viewport)
        {
            if (XRange != null)
            {
                newVisible.X = XRange.Start;
                newVisible.Width = XRange.End - XRange.Start;
            }
            if (YRange != null)
            {
                newVisible.Y = YRange.Start;
                newVisible.Height = YRange.End - YRange.Start;
            }
            return newVisible;
        }

        /// <summary>
        /// Changed only stores handlers; setting XRange or YRange does not raise it, so new ranges
        /// take effect at the next Apply.
        /// </summary>
        event EventHandler changed;
        public event EventHandler Changed
        {
            add { changed += value; }
            remove { changed -= value; }
        }

        #endregion
    }

    public class DisplayRange
    {
        public double Start { get; set; }
        public double End { get; set; }
        public DisplayRange(double start, double end)
        {
            Start = start;
            End = end;
        }
    }
}
