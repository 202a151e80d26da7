/*
 * Zenject factory that builds an IHttpHeaders from a dictionary mapping names to lists of values.
 */
using System.Collections.Generic;
using Zenject;

public class IHttpHeadersFactory : PlaceholderFactory<Dictionary<string, List<string>>, IHttpHeaders> { };
