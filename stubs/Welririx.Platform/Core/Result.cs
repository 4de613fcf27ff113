// Stand-in for the Welririx platform: Result, ResultSeverity and ResultException. Not the real product.
using System;
using System.Collections.Generic;

namespace Welririx.Core
{
    public enum ResultSeverity
    {
        Debug,
        Information,
        Warning,
        Error,
        CriticalError
    }

    [Serializable]
    public class Result
    {
        private static readonly Result success = new Result(0, ResultSeverity.Information, (string)null);
        private static readonly Result noDataFound = new Result(0, ResultSeverity.Information, "No data found.");

        public Result(long code, ResultSeverity severity, string message)
        {
            Code = code;
            Severity = severity;
            Message = message ?? "";
        }

        public Result(long code, ResultSeverity severity, System.Exception exception)
            : this(code, severity, exception == null ? "" : exception.Message)
        {
            Exception = exception;
        }

        public Result(string source, int code, ResultSeverity severity, string message)
            : this(code, severity, message)
        {
            Source = source;
        }

        public Result(string source, int code, ResultSeverity severity, System.Exception exception)
            : this(code, severity, exception)
        {
            Source = source;
        }

        public Result(long code, string message)
            : this(code, ResultSeverity.Error, message)
        {
        }

        public static Result Success
        {
            get { return success; }
        }

        public static Result NoDataFound
        {
            get { return noDataFound; }
        }

        public long Code { get; private set; }

        public ResultSeverity Severity { get; private set; }

        public string Message { get; private set; }

        public string Source { get; private set; }

        public System.Exception Exception { get; private set; }

        public bool IsSuccess
        {
            get { return Severity < ResultSeverity.Warning; }
        }

        public bool HasFailed
        {
            get { return !IsSuccess; }
        }

        public bool IsNoDataFound
        {
            get { return ReferenceEquals(this, noDataFound); }
        }

        public static Result operator +(Result a, Result b)
        {
            if (a == null || ReferenceEquals(a, success))
            {
                return b ?? success;
            }
            if (b == null || ReferenceEquals(b, success))
            {
                return a;
            }
            Result worst = b.Severity > a.Severity ? b : a;
            List<string> messages = new List<string>();
            foreach (Result r in new[] { a, b })
            {
                // an informative message (e.g. "No data found.") is not shown beside a warning or an error
                if (!string.IsNullOrEmpty(r.Message) && (r.Severity >= ResultSeverity.Warning || worst.Severity < ResultSeverity.Warning))
                {
                    messages.Add(r.Message);
                }
            }
            Result combined = new Result(worst.Code, worst.Severity, string.Join("\n", messages));
            combined.Source = worst.Source;
            combined.Exception = worst.Exception ?? (a.Exception ?? b.Exception);
            return combined;
        }

        public override string ToString()
        {
            return Severity + " " + Code + ": " + Message;
        }
    }

    [Serializable]
    public class ResultException : System.Exception
    {
        public ResultException(Result result)
            : base(result == null ? "" : result.Message, result == null ? null : result.Exception)
        {
            Result = result;
        }

        public Result Result { get; private set; }
    }
}
