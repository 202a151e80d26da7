using System;

/// <summary>
/// legacy Action Points data source
/// </summary>
public class VO_Turnover_Resource_DataSource : VO_Resource 
{
	public string url;
	/// <summary>
	/// Extension is stored separately from url rather than read from it.
	/// </summary>
	public string extension;
}
