/*
 * Zenject factory that builds an IMultipartForm from a dictionary of form fields.
 */
using System.Collections.Generic;

public class MultipartFormFactory : Zenject.PlaceholderFactory<Dictionary<string, object>, IMultipartForm> { }
