/*
 * Declares the contracts shared by the export models: a camera given by position, rotation,
 * horizontal field of view and near clip plane, the export kind enums, and IPNGExportModel, whose
 * setters configure a PNG export before Serialize produces its text.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IExportCamera
{
    Vector3 Translate { get; }
    Vector3 Rotate { get; }
    float HFov { get; }
    float NearClipPlane { get; }
}

public enum BlueprintExportType
{
    pdf,
    /// <summary>
    /// pdf takes the value 0 implicitly, so the two members are 0 and 1.
    /// </summary>
    png = 1
}

public enum BlueprintExportedItemTypes
{
    productsOnly,
    testersOnly,
    productAndTesters
}

public interface IExportModel
{
    string Serialize();
}

public interface IPNGExportModel : IExportModel
{
    void SetUseMainAuthoringCamera(bool useMainCamera);
    void SetUseUserAuthoringCameras(bool useUserCameras);
    void SetUISettings(ExportUISettings exportUISettings);
    void SetUseHdRaycaster(bool useHdRaycaster);
    void SetExportCamera(IExportCamera exportCamera);
    void SetCameraIdsBatches(List<List<string>> cameraIdBatches);
}
