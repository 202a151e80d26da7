/// <summary>
/// Selects how HttpProxy.Setup chooses the proxy for a request.
/// </summary>
public enum ProxyMode
{
    AUTO,
    SYSTEM,
    MANUAL
}
