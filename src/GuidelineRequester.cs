/*
 * Contracts for fetching, by id and via callback, a guideline and its source date.
 */
using System;

    public interface IGuidelineRequester
    {
        void Request(string id, Action<IGuideline> onGuidelineReceived);
    }

    public interface IGuidelineSourceDateRequester
    {
        void Request(string guidelineId, Action<DateTime?> onSourceDateRetrieved);
    }
