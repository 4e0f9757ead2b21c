/// <summary>
/// Failure results of an upload; UploadComponent reads negative values as failures and -3 as a
/// cancel.
/// </summary>
public enum ReturnSuccess
{
	FAILED = -1,
	USER_CANCELLED = -3
}
