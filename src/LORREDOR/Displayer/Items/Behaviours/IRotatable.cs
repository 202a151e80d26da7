/*
 * Declares rotation reads and changes, taking Euler angles or quaternions; only the local rotation
 * can be changed, the world rotation is read-only here.
 */
using UnityEngine;


namespace LORREDOR.Displayer.Items.Behaviours
{
    public interface IRotatable
    {
        Quaternion GetLocalRotation();

        Quaternion GetWorldRotation();

        void LocalRotate(Vector3 eulerAngles);

        void LocalRotate(Quaternion localRotation);

        void SetLocalRotation(Vector3 eulerAngles);

        void SetLocalRotation(Quaternion localRotation);

        void RotateAxis();
    }
}
