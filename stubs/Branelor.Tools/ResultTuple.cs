// Stand-in for Branelor.Tools (the maker's library, not served): ResultTuple, success or failure with a message.
namespace Branelor.Tools
{
    public class ResultTuple
    {
        private readonly bool ok;

        public string Message { get; }

        public ResultTuple(bool ok, string message)
        {
            this.ok = ok;
            Message = message;
        }

        public static ResultTuple CreateOkTuple() => new ResultTuple(true, string.Empty);

        public static ResultTuple CreateFailTuple(string message) => new ResultTuple(false, message);

        public bool IsOK() => ok;

        public override string ToString() => Message;
    }
}
