/*
 * Publishes screen aspect ratios and the inverse screen width as global shader values, and
 * rewrites them only when the integer screen size changes.
 */
using UnityEngine;

public class HUDLineController : MonoBehaviour
{
    int m_lastScreenWidth;
    int m_lastScreenHeight;
    
    void Awake()
    {
        // Zero never matches a real size, so the first LateUpdate always writes the values.
        m_lastScreenWidth = m_lastScreenHeight = 0;
    }

    void LateUpdate()
    {
        float screenWidth = LORREDOR.UI.Interface.UIMainController.RealScreenWidth;
        float screenHeight = LORREDOR.UI.Interface.UIMainController.RealScreenHeight;

        int newWidth = (int)screenWidth;
        int newHeight = (int)screenHeight;

        if (m_lastScreenWidth != newWidth || m_lastScreenHeight != newHeight)
        {
            // At 1920x1080 these are 1.777..., 0.5625 and 1/1920.
            Shader.SetGlobalFloat("_AspectRatio", screenWidth / screenHeight);
            Shader.SetGlobalFloat("_InvAspectRatio", screenHeight / screenWidth);

            Shader.SetGlobalFloat("_InvScreenWidth", 1.0f / screenWidth);
            
            m_lastScreenWidth = newWidth;
            m_lastScreenHeight = newHeight;
        }
    }

}
