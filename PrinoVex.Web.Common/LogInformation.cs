/*
 * Formats a log entry as user, category, function, item and message, and writes it at error, info
 * or warning level; each write does nothing when no logger is given.
 */
using System;
using log4net;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// One log entry; written to the logger given.
    /// </summary>
    public class LogInformation
    {
        public string FunctionName { get; set; }
        public string Message { get; set; }
        public string ItemID { get; set; }
        public string UserEmailID { get; set; }
        public string CategoryType { get; set; }

        public override string ToString()
        {
            // A null field becomes an empty gap between the spaces, so formatting never fails on
            // missing values.
            return $"{UserEmailID} {CategoryType} {FunctionName} {ItemID} : {Message}";
        }

        public void WriteErrorLog(Exception ex, ILog logger)
        {
            logger?.Error(this.ToString(), ex);
        }

        public void WriteInfoLog(ILog logger)
        {
            logger?.Info(this.ToString());
        }

        public void WriteWarningLog(Exception ex, ILog logger)
        {
            logger?.Warn(this.ToString(), ex);
        }
    }
}
