/// <summary>
/// Contract for sending user activity: Initialize with a user id, then Log action keys.
/// </summary>
public interface IActivityLogger
{
	void Initialize(string userId);
	void Log(string key, bool logErrorIfKeyNotFound = true);
}
