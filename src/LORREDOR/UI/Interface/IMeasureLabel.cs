/*
 * Declares a measurement label set up through write-only properties; the only readable state is
 * Hover, and user actions arrive through the OnEdit and OnDelete events.
 */
using LORREDOR.Displayer.Items.Behaviours;
using System;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Defines the measure label.
    /// </summary>
    public interface IMeasureLabel
    {
        string Text { set; }
        Color Color { set; }
        /// <summary>
        /// StartPosition and EndPosition give the two ends of the label's segment.
        /// </summary>
        Vector3 StartPosition { set; }
        Vector3 EndPosition { set; }
        Vector3 Normal { set; }
        /// <summary>
        /// Takes View or Plane from the Orientation enum.
        /// </summary>
        Orientation Orientation { set; }
        Boolean DrawInFront { set; }
        Int32 PixelSize { set; }
        Boolean IsEnabled { set; }
        Boolean EnableEdit { set; }
        Boolean EnableDelete { set; }

        //Read-Only properties
        Boolean Hover { get; }

        event Action OnEdit;
        event Action OnDelete;
        void Dispose();
    }
}
