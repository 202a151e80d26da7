/*
 * Fetches a guideline from a path-style URL and fills the IGuideline instance supplied at
 * construction by passing the response text to its Populate method. The callback gets that same
 * instance on success. On an HTTP failure or a Populate exception it gets null instead.
 */
using System;

public class GuidelineRequesterV5 : IGuidelineRequester
    {
        private readonly INetwork _network;
        private readonly API _api;
        private IGuideline _guideline;

        private Action<IGuideline> _onGuidelineReceivedCallback;

        private GuidelineRequesterV5(INetwork network, IGuideline guideline, API api)
        {
            _network = network;
            _guideline = guideline;
            _api = api;
        }

        public void Request(string id, Action<IGuideline> onGuidelineReceived)
        {
            _onGuidelineReceivedCallback = onGuidelineReceived ?? throw new ArgumentNullException("onGuidelineReceived");
            // For id "42" the URL is the API base followed by "/guidelines/42".
            _network.SendRequestAsync(_api.Url + "/guidelines/" + id, OnGuidelineAvailable, Priority.LOW, MethodType.GET);
        }

        private void OnGuidelineAvailable(IHttpResponse response)
        {
            // A local copy, so the failure branches can report null without clearing the injected
            // instance used by later requests.
            IGuideline guideline = _guideline;
            if (response.StatusDone)
            {
                try
                {
                    _guideline.Populate(response.Text);
                }
                catch (Exception e)
                {
                    Logger.LogError("Guideline deserialization failed: " + e.Message + "\nSerialized content: " + response.Text);
                    guideline = null;
                }
            }
            else
            {
                Logger.LogError("Error requesting : " + response.RequestURI + "\n");
                guideline = null;
            }

            _onGuidelineReceivedCallback?.Invoke(guideline);
        }
    }
