/*
 * Keeps a static registry of pending search requests and merges duplicates. Create hashes the post
 * body with MD5 and compares the URI and hash against every stored request. On a match it adds the
 * new callback to the stored request and returns null, so only one request is sent and every
 * caller is answered. Otherwise the request gets an id from the IdPool and is stored until Destroy
 * removes it from both collections.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace LORREDOR.Displayer.Services
{
    internal class SearchRequest
    {
        private static IdPool<SearchRequest> m_searchRequests = new IdPool<SearchRequest>();
        /// <summary>
        /// Same requests as the pool, kept as a list for duplicate checks and id lookup.
        /// </summary>
        private static List<SearchRequest> m_searchRequestsList = new List<SearchRequest>();
        public int id;
        public string requestUri;
        public Action<List<IElement>, List<string>> responseCallback;
        public byte[] postDataHash;
        /// <summary>
        /// A single MD5 instance shared by every request.
        /// </summary>
        private static MD5 md5 = new MD5CryptoServiceProvider();

        public SearchRequest(string requestUri, byte[] postData, Action<List<IElement>, List<string>> responseCallback)
        {
            id = -1;
            this.requestUri = requestUri;
            postDataHash = md5.ComputeHash(postData);
            this.responseCallback = responseCallback;
        }

        public static SearchRequest Create(string searchRequestApiUri, byte[] postData, Action<List<IElement>, List<string>> responseCallback)
        {
            SearchRequest searchRequest = new SearchRequest(searchRequestApiUri, postData, responseCallback);

            for (int i = 0; i < m_searchRequestsList.Count; ++i)
            {
                SearchRequest storedServiceRequest = m_searchRequestsList[i];
                if (storedServiceRequest.HasSameContent(searchRequest))
                {
                    Logger.Log("SAME service request, ADDING callback to request with id : " + (storedServiceRequest.id).ToString() + "\n", Logger.DebugMask.Item);
                    storedServiceRequest.responseCallback += responseCallback;
                    // Null tells the caller the request was merged into an existing one.
                    return null;
                }
            }

            searchRequest.id = m_searchRequests.AddObject(searchRequest);
            m_searchRequestsList.Add(searchRequest);

            return searchRequest;
        }

        public static void Destroy(SearchRequest searchRequest)
        {
            m_searchRequests.RemoveObject(searchRequest.id);
            m_searchRequestsList.Remove(searchRequest);
        }

        public bool HasSameContent(SearchRequest searchRequest)
        {
            if (!requestUri.Equals(searchRequest.requestUri))
            {
                return false;
            }
            // Bodies are compared by their hashes only.
            return ByteUtils.ByteArrayEquals(postDataHash, searchRequest.postDataHash);
        }

        /// <summary>
        /// Linear search by id; returns null when no stored request has it.
        /// </summary>
        public static SearchRequest GetServiceRequest(int id)
        {
            SearchRequest request = null;
            for (int i = 0; i < m_searchRequestsList.Count; ++i)
            {
                request = m_searchRequestsList[i];
                if (request.id == id)
                {
                    return request;
                }
            }

            return null;
        }
    }
}
