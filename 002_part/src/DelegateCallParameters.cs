/// <summary>
/// Delegate call parameters.
/// </summary>
public class DelegateCallParameters
{
	/// <summary>
	/// The delegate server url.
	/// </summary>
	public string uploadDelegateServerURL;

	/// <summary>
	/// The delegate url.
	/// </summary>
	public string delegateUrl;

	/// <summary>
	/// The delegate token.
	/// </summary>
	public string delegateToken;

	/// <summary>
	/// The delegate json.
	/// </summary>
	public string delegateJson;

	/// <summary>
	/// The delegate header.
	/// </summary>
	public string delegateHeader;
}
