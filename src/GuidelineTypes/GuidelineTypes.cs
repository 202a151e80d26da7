/*
 * Supplies text labels for three guideline kinds through one interface, and the global using makes
 * the namespace visible project-wide.
 */
global using GuidelineTypes;
using System;

namespace GuidelineTypes
{
    public interface IGuidelineTypes
    {
        String Guideline { get; }
        String Guideline2D { get; }
        String Guideline3D { get; }
    }
    public sealed class GuidelineTypesV4
        : IGuidelineTypes
    {
        
        public String Guideline { get; } = "guideline";
        public String Guideline2D { get; }= "Guideline_2d";
        public String Guideline3D { get; } = "Guideline_3d";
    }

    /// <summary>
    /// Shares the plain label with the V4 class but spells the 2D and 3D labels in upper case;
    /// unlike that class, this one is not sealed.
    /// </summary>
    public class GuidelineTypesV5
        : IGuidelineTypes
    {
        
        public String Guideline { get; private set; } = "guideline";
        public string Guideline2D { get; } = "GUIDELINE_2D";
        public string Guideline3D { get; } = "GUIDELINE_3D";
    }
}
