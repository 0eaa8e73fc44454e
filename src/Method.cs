/// <summary>
/// Two request verbs, GET and POST, with values 0 and 1.
/// </summary>
public enum Method
{
	GET,
	POST
}
