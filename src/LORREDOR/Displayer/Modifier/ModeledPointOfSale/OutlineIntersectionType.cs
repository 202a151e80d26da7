using LORREDOR.Command;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Behaviours;
using LORREDOR.Displayer.Modifier.ModeledPointOfSale.Domain;
using LORREDOR.Displayer.Modifier.ModularObject;
using LORREDOR.Displayer.Scene.Reader;
using LORREDOR.Displayer.Scene.Writer;
using LORREDOR.Utils;
using Newtonsoft.Json;
using UnityEngine;
using Ray = UnityEngine.Ray;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale 
{
    /// <summary>
    /// Defines the type of intersection between the ray and a outline
    /// </summary>
    public enum OutlineIntersectionType 
    {
        /// <summary>
        /// Zero, so a default-initialised hit info reports no intersection, and every hover,
        /// selection and double-click branch treats it as a miss.
        /// </summary>
        None = 0,
        Point,    //The intersection is a point of the outline
        Edge,    //The intersection is an edge of the outline
        Opening, //The intersection is an opening of the outline
    }
}
