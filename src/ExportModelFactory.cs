/*
 * Zenject factory that creates an export model of type T without arguments.
 */
using Zenject;

public class ExportModelFactory<T>: PlaceholderFactory<T> where T:IExportModel {}
