/// <summary>
/// Tells whether the platform supports compute shaders, behind an interface.
/// </summary>
public interface ISystemInfo
{
    bool SupportsComputeShader { get; }
}
