/// <summary>
/// Exposes an encoded multipart body together with the Content-Type header that describes it.
/// </summary>
public interface IMultipartForm
{
    byte[]              Payload           { get; }
    IHttpHeaders        ContentTypeHeader { get; }
}
