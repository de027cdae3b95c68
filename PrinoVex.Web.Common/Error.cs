using System;
using System.Collections.Generic;

namespace PrinoVex.Web.Common
{
    /// <summary>
    /// An error code with the exception that caused it; an exception may itself carry an Error
    /// (ProviderException), so the two can wrap each other.
    /// </summary>
    public class Error
    {
        public ErrorCode ErrorCode { get; set; }

        public Exception ErrorException { get; set; }

        /// <summary>
        /// Parameterless constructor for the data store.
        /// </summary>
        public Error()
        {
        }

        public Error(ErrorCode ErrorCode) : this(ErrorCode, null)
        {
        }

        public Error(ErrorCode ErrorCode, Exception ErrorException)
        {
            this.ErrorCode = ErrorCode;
            this.ErrorException = ErrorException;
        }

        /// <summary>
        /// True when the error or any error wrapped in its ProviderException chain has the code.
        /// </summary>
        public static bool ErrorCodeIs(ErrorCode ErrorCode, Error Error)
        {
            HashSet<Error> Seen = new HashSet<Error>();
            while (Error != null && Seen.Add(Error))
            {
                if (Error.ErrorCode == ErrorCode)
                {
                    return true;
                }
                Error = (Error.ErrorException as ProviderException)?.Error;
            }
            return false;
        }

        /// <summary>
        /// True when the error is non-recoverable for the batch or job; the error to queue is
        /// given back.
        /// </summary>
        public static bool ValidateErrorToDisContinue(Error Input, out Error ReturnError)
        {
            ReturnError = Input;
            return ErrorCodeIs(ErrorCode.DisContinuedDueToErrors, Input);
        }
    }

    /// <summary>
    /// Failure reasons; several spellings name the same idea and are kept as the code uses them.
    /// </summary>
    public enum ErrorCode
    {
        UnknownError,
        Exception,
        GenericException,
        ProviderReadItemFailed,
        DestinationWriteFailed,
        DestinationItemConvertionFailed,
        DisContinuedDueToErrors,
        OverSizeMessage,
        DocumentOverSize,
        DocumentNotFound,
        ConvertException,
        ConverterConvertFolderItemError,
        ErrorConvertingEmailItem,
        GENERAL_CONVERT_FAILURE,
        ItemConvertIssue,
        MigrationHandlerError,
        MigrationHandlerToolException_ErrorInConvertingData,
        UserMailboxDataConvertFailed,
        GMCRIEMailItem,
        GMCRIFolderItem,
        GMCRIDocumentItem,
        GMCRICalendarItem,
        GMCRIContactItem,
        GMCRIDUMTemppth,
    }

    /// <summary>
    /// Reason a destination refused a write.
    /// </summary>
    public enum WriteFailReason
    {
        OverSizeMessage,
    }

    /// <summary>
    /// Thrown by providers; carries the Error that describes the failure.
    /// </summary>
    public class ProviderException : Exception
    {
        public Error Error { get; private set; }

        public ProviderException(string Message, Error Error) : base(Message, Error?.ErrorException)
        {
            this.Error = Error;
        }

        /// <summary>
        /// Runs a provider call; any failure other than a ProviderException becomes one with the
        /// code, its message Prefix followed by the failure's.
        /// </summary>
        public static TResult Wrap<TResult>(Func<TResult> Call, ErrorCode Code, string Prefix)
        {
            try
            {
                return Call();
            }
            catch (Exception ex) when (!(ex is ProviderException))
            {
                throw new ProviderException(Prefix + ex.Message, new Error(Code, ex));
            }
        }
    }
}
