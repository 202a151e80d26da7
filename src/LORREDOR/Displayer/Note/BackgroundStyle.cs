/*
 * Serializable background styles for a note; None is pinned to zero, so a default-initialized
 * value means no background.
 */
using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Behaviours;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale.Domain;
using LORREDOR.Displayer.Scene.Reader;
using LORREDOR.Displayer.Scene.Writer;
using System;
using UnityEngine;
using Object = System.Object;

namespace LORREDOR.Displayer.Note 
{
    /// <summary>
    /// Defines the style of the background
    /// </summary>
    [Serializable]
    public enum BackgroundStyle
    {
        None = 0,
        /// <summary>
        /// Bubble, BubbleAndArrow and Arrow follow as 1, 2 and 3, so reordering them changes their
        /// numeric values.
        /// </summary>
        Bubble,
        BubbleAndArrow,
        Arrow,
    }
}
