/*
 * Encodes a dictionary of string fields and file parameters into a multipart/form-data body when
 * the object is built, and makes a matching Content-Type header. The constructor picks a random
 * boundary, then builds the payload, then the header. Both builders read that boundary, so it must
 * be set before either one runs. Parts are written in the dictionary's enumeration order and end
 * with a closing boundary line.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class MultipartForm : IMultipartForm
{
    readonly string             _boundary;
    readonly Encoding           _encoding        = Encoding.UTF8;
    readonly IHttpHeadersFactory _httpHeadersFactory;

    public byte[]               Payload             { get; }
    public IHttpHeaders         ContentTypeHeader   { get; }

    MultipartForm(Dictionary<string, object> payloadParameters, IHttpHeadersFactory httpHeadersFactory)
    {
        // This rejects both a null and an empty dictionary: for null, the null-conditional gives
        // null, null > 0 is false, and the negation throws.
        if (!(payloadParameters?.Count > 0))
        {
            throw new ArgumentException(nameof(payloadParameters));
        }

        // The "N" format gives 32 hex digits with no hyphens, which keeps the boundary unlikely to
        // appear inside field or file content.
        _boundary           = $"----------{Guid.NewGuid():N}";
        _httpHeadersFactory  = httpHeadersFactory;

        Payload             = BuildFormData(payloadParameters);
        ContentTypeHeader   = BuildContentTypeHeader();
    }

    byte[] BuildFormData(Dictionary<string, object> payloadParameters)
    {
        using (System.IO.Stream formDataStream = new System.IO.MemoryStream())
        {
            // A CRLF goes before every part except the first, so each boundary line starts on a
            // new line. The footer adds its own leading CRLF.
            var needsCLRF = false;

            foreach (var param in payloadParameters)
            {
                // A null value anywhere stops the build, even when earlier parts are already
                // written.
                if (param.Value == null) throw new ArgumentNullException($"The key {param.Key}has a null value.");

                if (needsCLRF) formDataStream.Write(_encoding.GetBytes("\r\n"), 0, _encoding.GetByteCount("\r\n"));

                needsCLRF = true;

                if (param.Value is FileParameter field)
                {
                    // When FileName is null the key is used as the file name. Every file part is
                    // labelled application/octet-stream.
                    string header =
                        $"--{_boundary}\r\nContent-Disposition: form-data; name=\"{param.Key}\"; filename=\"{field.FileName ?? param.Key}\"\r\nContent-Type: {FileParameter.CONTENT_TYPE}\r\n\r\n";

                    formDataStream.Write(_encoding.GetBytes(header), 0, _encoding.GetByteCount(header));

                    // Write the file data directly to the Stream, rather than serializing it to a string.
                    formDataStream.Write(field.Content, 0, field.Content.Length);
                }
                else if (param.Value is string value)
                {
                    string postData = $"--{_boundary}\r\nContent-Disposition: form-data; name=\"{param.Key}\"\r\n\r\n{value}";
                    formDataStream.Write(_encoding.GetBytes(postData), 0, _encoding.GetByteCount(postData));
                }
                else
                {
                    // Only FileParameter and string values can be encoded.
                    throw new ArgumentException($"Type {param.Value.GetType()} can not be serialized in the multipart form data.");
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + _boundary + "--\r\n";
            formDataStream.Write(_encoding.GetBytes(footer), 0, _encoding.GetByteCount(footer));
            // The stream is rewound so the read below starts from the first byte.
            formDataStream.Position = 0;

            // Dump the Stream into a byte[]
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            return formData;
        }
    }

    IHttpHeaders BuildContentTypeHeader()
    {
        // This uses the same boundary as the payload, so the receiver can split the parts.
        string contentType = "multipart/form-data; boundary=" + this._boundary;

        var contentTypeHeader = new Dictionary<string, List<string>>
        {
            { "Content-Type", new List<string>{ contentType } }
        };

        return _httpHeadersFactory.Create(contentTypeHeader);
    }
}
