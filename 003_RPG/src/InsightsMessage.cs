using System;
using System.Collections.Generic;

/// <summary>
/// An error noted for the diagnostics: the exception and named details about it.
/// </summary>
public class InsightsMessage
{
	public Exception Exception;
	public Dictionary<string, string> Parameters = new Dictionary<string, string>();
}
