using System;

/// <summary>
/// A web link shown by ComponentLink: localisation key of its name, and its address.
/// </summary>
[Serializable]
public class Link
{
	public string Name;
	public string Url;
}
