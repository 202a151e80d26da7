/// <summary>
/// Holds a proxy mode, address and credentials, which Setup applies to a web request.
/// </summary>
public interface IHttpProxy
{
    ProxyMode Mode { get; set; }

    string Url { get; set; }

    string Username { get; set; }

    string Password { get; set; }

    string Domain { get; set; }

    void Setup(IHttpWebRequestWrapper webRequest);
}
