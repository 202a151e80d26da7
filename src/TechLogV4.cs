/*
 * Log entry in the shape XmlSerializer writes: a type attribute, then level as an integer, and
 * message and stack trace elements. The public constructor copies an ILog, throws on null and
 * fixes Type to VO_Log. Level itself is ignored by XML and travels through LevelInt, whose setter
 * casts the integer back.
 */
using System;
using System.Xml.Serialization;

public class TechLogV4 : ITechLog
{
    private LogLevel _level;

    // xml node "type"
    [XmlAttribute(AttributeName = "type")]
    public string Type { get; set; }

    [XmlIgnore]
    public LogLevel Level
    {
        get { return _level; }
        set { _level = value; }
    }

    // xml node "level"
    [XmlElement(ElementName = "level")]
    public int LevelInt 
    {
        get
        {
            return (int)Level;
        }
        set
        {
            Level = (LogLevel)value;
        }
    }

    // xml node "message"
    [XmlElement(ElementName = "message")]
    public string Message { get; set; }

    // xml node "stackTrace"
    [XmlElement(ElementName = "stackTrace")]
    public string StackTrace { get; set; }


    /// <summary>
    /// Construct a V4-compliant log based on an ILog.
    /// </summary>
    public TechLogV4(ILog log)
    {
        if (log == null)
            throw new ArgumentNullException("log");

        // With AppVersion.Instance printing as V, a message M becomes (V)M, with no space between.
        var appVersion = "(" + AppVersion.Instance + ")";

        Level = log.Level;
        Message = appVersion + log.Message;
        StackTrace = log.StackTrace;
        Type = "VO_Log";
    }

    private TechLogV4()
    { }
}
