/*
 * Immutable outcome of a connection scan. The private constructor means instances come only from
 * Ok, which carries an empty message, or Error, which carries the given text.
 */
namespace DorroZa.Commands
{
    public class ConnectionScanCompleteMessage
    {
        private ConnectionScanCompleteMessage(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public static ConnectionScanCompleteMessage Ok()
        {
            return new ConnectionScanCompleteMessage(true, string.Empty);
        }

        public static ConnectionScanCompleteMessage Error(string message)
        {
            return new ConnectionScanCompleteMessage(false, message);
        }

        public bool IsSuccess { get; }

        public string Message { get; }

        public override string ToString()
        {
            // For example, Error("x") formats as "(IsSuccess = False, Message = x)".
            return $"(IsSuccess = {IsSuccess}, Message = {Message})";
        }
    }
}
