/*
 * Fetches a guideline as XML and deserializes it. For the public IW session only, it also fetches
 * the guideline's source save date at the same time and merges the two. Both completions go
 * through OnRequestDone, which records which half has arrived. The callback runs once both halves
 * are in, and it sets SourceLastSaveDateUTC only when both values are non-null. A failure in
 * either half still counts as arrived, so the callback gets a null guideline or an unmodified one.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

public class GuidelineRequesterV4 : IGuidelineRequester
{
    private readonly INetwork _network;
    private readonly API _api;
    private readonly IGuidelineSourceDateRequester _guidelineSourceDateRequester;
    private readonly ISessionInfo _sessionInfo;

    private System.Action<IGuideline> _onGuidelineReceivedCallback;

    /// <summary>
    /// Readiness flags: the callback waits until both are true.
    /// </summary>
    private bool _guidelineReceived;
    private bool _sourceDateReceived;
    private Guideline_VO _voGuideline;
    private DateTime? _sourceDate;

    private GuidelineRequesterV4(INetwork network, API api, IGuidelineSourceDateRequester guidelineSourceDateRequester, ISessionInfo sessionInfo)
    {
        _network = network;
        _api = api;
        _guidelineSourceDateRequester = guidelineSourceDateRequester;
        _sessionInfo = sessionInfo;
    }

    public void Request(string id, Action<IGuideline> onGuidelineReceived)
    {
        if (string.IsNullOrEmpty(id))
        {
            throw new ArgumentNullException("id");
        }

        _onGuidelineReceivedCallback = onGuidelineReceived ?? throw new ArgumentNullException("onGuidelineReceived");
        // Cleared before the requests are sent, so the readiness check in OnRequestDone starts
        // fresh for this id.
        _guidelineReceived = false;
        _sourceDateReceived = false;
        _voGuideline = null;
        _sourceDate = null;
        if (_sessionInfo.Environment == LORREDORUrlParser.EnvironmentType.ENVIRONMENT_PUBLIC && _sessionInfo.Project == Project.IW)
        {
            _guidelineSourceDateRequester.Request(id, OnRequestDone);
        }
        else
        {
            // No date is fetched in this case, so marking it as already arrived lets the guideline
            // alone trigger the callback.
            _sourceDateReceived = true;
        }
        _network.SendRequestAsync(_api.Url + "/data/guideline/get?parameters=<id>" + id + "</id>", OnGuidelineAvailable, Priority.LOW, MethodType.GET);
    }

    private void OnGuidelineAvailable(IHttpResponse response)
    {
        if (response.StatusDone)
        {
            try
            {
                Logger.Log("OnGuidelineAvailable  text: " + response.Text + "\n", Logger.DebugMask.Network);
                XmlTextReader xmlReader = new XmlTextReader(new StringReader(response.Text));
                XmlSerializer serialiser = new XmlSerializer(typeof(Guideline_VO));
                _voGuideline = (Guideline_VO)serialiser.Deserialize(xmlReader);
            }
            catch (Exception e)
            {
                Logger.LogError("Error deserializing VO_Guideline. Exception :\n" + e);
            }
        }
        else
        {
            Logger.LogError("Error requesting : " + response.RequestURI + "\n");
        }
        // Called on failure too, with _voGuideline still null from the reset in Request, so the
        // callback is never left waiting on the guideline half.
        OnRequestDone(_voGuideline);
    }

    private void OnRequestDone<T>(T result)
    {
        // T is fixed by the caller: Guideline_VO from OnGuidelineAvailable and DateTime? from the
        // source-date callback, so these type tests tell which half has arrived.
        if (typeof(T) == typeof(Guideline_VO))
        {
            _voGuideline = result as Guideline_VO;
            _guidelineReceived = true;
        }

        if (typeof(T) == typeof(DateTime?))
        {
            _sourceDate = result as DateTime?;
            _sourceDateReceived = true;
        }

        if (_guidelineReceived && _sourceDateReceived)
        {
            if (_voGuideline != null && _sourceDate != null)
            {
                _voGuideline.SourceLastSaveDateUTC = _sourceDate;
            }
            
            _onGuidelineReceivedCallback?.Invoke(_voGuideline);
        }
    }
}
