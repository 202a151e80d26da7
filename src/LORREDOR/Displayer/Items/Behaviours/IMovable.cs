/*
 * Declares position reads and moves for an item in local and world space, both as absolute sets
 * and as relative translations.
 */
using UnityEngine;


namespace LORREDOR.Displayer.Items.Behaviours
{
    public interface IMovable
    {
        Vector3 GetLocalPosition();

        Vector3 GetWorldPosition();

        void LocalTranslate(Vector3 localTranslation);

        void WorldTranslate(Vector3 worldTranslation);

        void SetWorldPosition(Vector3 worldPosition);

        void SetLocalPosition(Vector3 localPosition);
    }
}
