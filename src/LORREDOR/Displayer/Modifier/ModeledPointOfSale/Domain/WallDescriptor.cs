using LORREDOR.Displayer.Scene.Reader;
using LORREDOR.Displayer.Scene.Writer;
using Newtonsoft.Json;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier.ModeledPointOfSale.Domain
{
}
