/*
 * Holds a dot-separated token string and reads fields from its second section, a base64url-encoded
 * JSON payload, into this object. Set decodes before assigning Content, so a failed decode leaves
 * Content unchanged.
 */
using System;
using System.Text;
using Newtonsoft.Json;

public class Token : IToken
{
    public string Content { get; private set; }

    /// <summary>
    /// Stays -1 until a decoded payload supplies an "exp" field.
    /// </summary>
    [JsonProperty("exp")]
    public double ExpirationTime { get; private set; } = -1;

    public Token(string content)
    {
        Set(content);
    }

    public void Set(string content)
    {
        if (string.IsNullOrEmpty(content))
        {
            throw new ArgumentException("The content of the token is null or empty");
        }

        Decode(content);
        Content = content;
    }

    private void Decode(string content)
    {
        try
        {
            string[] tokenSections = content.Split('.');

            if (tokenSections.Length > 2)
            {
                string payload = tokenSections[1].Replace('-', '+').Replace('_', '/');
                // Restores stripped padding: a 10-character payload gives 4-2=2 and adds "=", "=";
                // a length that is a multiple of 4 gives 4, which adds nothing.
                int equalChar = 4 - payload.Length % 4;

                if (equalChar < 4)
                {
                    payload += new string('=', equalChar);
                }

                var decodedInfo = Convert.FromBase64String(payload);
                var jsonDecodedInfo = Encoding.ASCII.GetString(decodedInfo);
                JsonConvert.PopulateObject(jsonDecodedInfo, this);
            }
            else
            {
                throw new FormatException("Token has an invalid format");
            }
        }
        catch (Exception e)
        {
            // Every failure, including the format check above, is rethrown as a FormatException.
            throw new FormatException(
                "Decode failed for content :\n" + content + "\n" + e.Message + "\n" + e.StackTrace);
        }
    }
}
