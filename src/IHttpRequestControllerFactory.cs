/*
 * Zenject factory that creates a request controller from an id, URI, payload, method, headers and
 * cookies.
 */
using Zenject;
using System.Net;

public class IHttpRequestControllerFactory : PlaceholderFactory<int, string, byte[], MethodType, IHttpHeaders, CookieCollection, IHttpRequestController> { };
