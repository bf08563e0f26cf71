/*
 * Shared service functions; WriteLog puts one line into the program's log.
 */
namespace Form
{
    public static class BaseService
    {
        public static void WriteLog(string message)
        {
            AppLog.Info(message);
        }
    }
}
