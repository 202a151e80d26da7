public interface IActivityLogger
{
	void Initialize(string userId);
	void Log(string action, bool logErrorIfKeyNotFound = true);
}
