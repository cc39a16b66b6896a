/*
 * Defines data shapes shared across the service: an operation result that defaults to success and
 * can carry error text and typed data, an error-code formatter, and request types. Each request's
 * Validate chains Require calls on one RequestValidation, which collects a message for every
 * missing value.
 */
using System.Collections.Generic;

namespace Entities
{
    public class OperationResult
    {
        /// <summary>
        /// Defaults to true, so a result built without setting it reports success.
        /// </summary>
        public bool Result { get; set; } = true;
        public string ErrorCodes { get; set; }
    }

    public class OperationResult<T> : OperationResult
    {
        public T Data { get; set; }
    }
}

namespace Entities.Common
{
    public enum ErrorId
    {
        ParameterError,
        UnknownError
    }

    public static class HelpersTools
    {
        public static string GetErrorCode(ErrorId errorId, string message)
        {
            // Gives the enum name, a colon and the message, e.g. ParameterError with "bad id"
            // gives "ParameterError: bad id".
            return errorId + ": " + message;
        }
    }
}

namespace Entities.Request
{
    public class RequestValidation
    {
        public string Messages { get; private set; }

        public bool IsOk
        {
            get { return string.IsNullOrEmpty(Messages); }
        }

        public RequestValidation Require(string name, object value)
        {
            // A value counts as missing when it is null or its ToString is empty. A Dictionary's
            // ToString is its type name, so an empty fieldValues still passes.
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                // Messages starts null and each failure appends to it, so IsOk turns false at the
                // first missing value. Missing UserName and Location gives "The UserName is
                // required. The Location is required. ".
                Messages += "The " + name + " is required. ";
            }
            return this;
        }
    }

    public class FindIdRequest
    {
        public string UserName { get; set; }
        public string ProjectName { get; set; }
        public string Location { get; set; }

        public RequestValidation Validate()
        {
            return new RequestValidation().Require("UserName", UserName).Require("ProjectName", ProjectName).Require("Location", Location);
        }
    }

    public class RecordFieldsRequest
    {
        public string UserName { get; set; }
        public string ProjectName { get; set; }
        public string RecordId { get; set; }
        public Dictionary<string, string> fieldValues { get; set; }

        public RequestValidation Validate()
        {
            return new RequestValidation().Require("UserName", UserName).Require("ProjectName", ProjectName).Require("RecordId", RecordId).Require("fieldValues", fieldValues);
        }
    }
}

namespace Entities.Response
{
    public class FindIdResponse
    {
        public List<int> IdCollection { get; set; }
    }
}
