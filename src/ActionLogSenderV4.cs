/*
 * Posts action logs as a URL-escaped XML document in a form field named parameters, keyed by the
 * element id as guidelineId, with no additional headers.
 */
using System.Collections.Generic;
using System.Text;

public class ActionLogSenderV4 : LogSender<IActionLog>
{
    protected override string BuildRequestURI()
    {
        return _api.Url + "/data/guideline/logactions";
    }

    protected override byte[] FillRequestPost(List<IActionLog> actionLogs)
    {
        var sb = new StringBuilder("<params>");
        sb.AppendFormat("<guidelineId>{0}</guidelineId><actions>", ElementId);

        foreach (var log in actionLogs)
        {
            // CDATA keeps markup characters in each action text from being parsed as XML.
            sb.AppendFormat("<action><![CDATA[{0}]]></action>", log.Action);
        }

        sb.Append("</actions></params>");

        string parametersStr = "parameters=" + UnityEngine.WWW.EscapeURL(sb.ToString());
        return Encoding.UTF8.GetBytes(parametersStr);
    }

    protected override IHttpHeaders GetAdditionalHeaders()
    {
        return null;
    }
}
