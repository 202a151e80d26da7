/*
 * Contract for exporting a composite and reporting the resulting URL through a callback.
 */
using System;

public interface ICompositeExporter
{
    void Export(string compositeSource, Action<string> onCompositeUrlReceived);
}
