/*
 * Zenject factory producing IExportCamera instances from two floats and two vectors.
 */
using UnityEngine;
using Zenject;

public class ExportCameraFactory : PlaceholderFactory<float,float,Vector3,Vector3,IExportCamera> {
        
}
