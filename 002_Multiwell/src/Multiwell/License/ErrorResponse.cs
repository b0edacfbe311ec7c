/*
 * Turns a failed license-service reply into a throwable exception that carries the HTTP reason and
 * an error text and ID parsed from the reply body.
 */
using System;
using System.Linq;
using System.Security;
using Newtonsoft.Json;

namespace Multiwell.License
{
  public class ErrorResponse : Exception
  {
    public ErrorResponse(string message, string reason, string errorMessage, string errorId) : base(message)
    {
      Reason = reason;
      ErrorMessage = errorMessage;
      ErrorID = errorId;
    }

    /// <summary>
    /// For example, Reason "Bad Request", ID "E1" and text "Expired" produce the base message, a
    /// blank line, "Bad Request", then "E1: Expired".
    /// </summary>
    public override string Message => base.Message + $"\r\n\r\n{Reason}\r\n{ErrorID}: {ErrorMessage}";

    public string Reason { get; }
    public string ErrorMessage { get; }
    public string ErrorID { get; }

    public static ErrorResponse FromJson(string reason, string json)
    {
      var settings = new JsonSerializerSettings();
      // Every parse error is marked handled, so a body that is not a JSON string array yields
      // null, which becomes an empty array.
      settings.Error += (s, e) =>
      {
        e.ErrorContext.Handled = true;
      };
      var messages = JsonConvert.DeserializeObject<string[]>(json, settings) ?? new string[0];
      // The first array element becomes the error text and the second becomes the ID; either is
      // null if the array is too short.
      return new ErrorResponse("Failed to get valid license.", reason, messages.FirstOrDefault(), messages.Skip(1).FirstOrDefault());
    }
  }
}
