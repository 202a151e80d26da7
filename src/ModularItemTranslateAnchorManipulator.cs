/*
 * Acts as a sphere drag handle for one chain controller and draws a billboarded double arrow along
 * that controller's Axis. The arrow fades between alpha 0.4 and 1 on hover, and the chain's
 * measures are switched on while a drag lasts.
 */
using UnityEngine;

using LORREDOR.Displayer.Modifier.ModularObject;
using LORREDOR.Manipulation.Controller;

public class ModularItemTranslateAnchorManipulator : SphereTranslateManipulator
{
    private HUDArrowRenderer m_arrowRenderer;
    private Controller m_controller;

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Must run after the base Init has stored the color, because the arrow takes m_color with
    /// alpha forced to 0.4. The pick sphere is fixed at 40 pixels.
    /// </summary>
    public void SetHUDRendererParameters()
    {
        this.m_arrowRenderer = this.gameObject.AddComponent<HUDArrowRenderer>();
        this.m_arrowRenderer.ArrowType = ArrowType.Double;
        this.m_arrowRenderer.Billboard = true;
        this.m_arrowRenderer.Material.shader = GraphicsManager.GetInstance().m_selfIllumOverlayShader;
        // Raises the queue by 10 so the arrow draws after materials at the shader's original
        // queue.
        this.m_arrowRenderer.Material.renderQueue += 10;
        this.m_arrowRenderer.EnableFixedSize(0.0f, 11, 16);

        this.m_arrowRenderer.IsEnabled = this.enabled;
        this.m_color.a = 0.4f;
        this.m_arrowRenderer.Color = m_color;

        EnableFixedSize(40);
    }

    public void Init(Controller controller, ConstrainedTranslateController translateController, Color color, ConstrainedTranslateController.DegreeOfFreedom degreeOfFreedom)
    {
        Init(translateController, color, degreeOfFreedom);

        m_controller = controller;
        m_fixedSize = true;

        SetHUDRendererParameters();
    }

    protected override void Update()
    {
        base.Update();

        // Only draws when the handle lies in front of the camera, that is at positive depth along
        // forward.
        if (m_fixedSize && Vector3.Dot(this.m_translateController.ControllerPosition - m_cameraTransform.position, m_cameraTransform.forward) > 0.0f)
        {
            Vector3 baseArrowVector = m_controller.Axis;
            Vector3 localArrowVector = this.m_transform.InverseTransformDirection(baseArrowVector);

            // Uses Axis in the handle's local space, scaled to 1.2 times the arrow length in each
            // direction; an ArrowLength of 0.1 gives endpoints at plus and minus 0.12.
            Vector3 arrowVector = 1.2f * m_arrowRenderer.ArrowLength * localArrowVector;

            this.m_arrowRenderer.UpdateMesh(new Vector3[]{-arrowVector, arrowVector}, Space.Self);
            this.m_arrowRenderer.Transform.position = m_translateController.ControllerPosition;
        }
    }

    public override void OnPickBegin(Ray cursorRay)
    {
        m_controller.ControllerChain.ToggleMeasuresForController(m_controller, true);
        // Called before base.OnPickBegin sets m_isTranslating, because OnHoverExit ignores calls
        // during a drag; this resets the alpha to 0.4 when the handle is grabbed.
        OnHoverExit();
        base.OnPickBegin(cursorRay);
    }

    public override void OnPickEnd()
    {
        m_controller.ControllerChain.ToggleMeasuresForController(m_controller, false);
        base.OnPickEnd();
    }

    protected override void OnToggle(bool enabled)
    {
        if (m_arrowRenderer != null)
            m_arrowRenderer.IsEnabled = enabled;
    }

    public override void OnHoverEnter()
    {
        if (!this.m_isTranslating)
        {
            // Hover colour changes are skipped during a drag, so the alpha stays as it was at grab
            // time.
            this.m_color.a = 1.0f;
            m_arrowRenderer.Color = m_color;
        }
    }

    public override void OnHoverExit()
    {
        if (!this.m_isTranslating)
        {
            this.m_color.a = 0.4f;
            m_arrowRenderer.Color = m_color;
        }
    }
}
