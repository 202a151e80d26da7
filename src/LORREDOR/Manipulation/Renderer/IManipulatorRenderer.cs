/*
 * Lets a manipulator renderer react to being enabled and disabled.
 */
namespace LORREDOR.Manipulation.Renderer
{
    public interface IManipulatorRenderer
    {
        void OnEnable();
        void OnDisable();
    }
}
