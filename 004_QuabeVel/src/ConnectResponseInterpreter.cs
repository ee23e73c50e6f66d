/*
 * Classifies a ConnectRequestParentalNagging as unauthorised, too old, okay or failed. Only the
 * yourMomWantsHelpWithTheVCR request type is age-checked. Its RequestId prefix gives a send time,
 * and the request is rejected if it is older than 90 minutes and the first inner request's type is
 * in a fixed list.
 */
using System.Text.Json;
using Shared.Core;
using QuabeVel.Enums;
using QuabeVel.Models;
using Microsoft.Extensions.Logging;


namespace QuabeVel
{
    public class ConnectResponseInterpreter
    {

        private readonly ILogger _log;

        public ConnectResponseInterpreter(ILogger<ConnectResponseInterpreter> log)
        {
            _log = log;
        }

        public EConnectResponseResult GetConnectResponseStatus(ConnectRequestParentalNagging request)
        {

            // The message text must match exactly. A null request passes this check, then throws
            // below and returns Unknown.
            if (request?.Message == "Not authenticated")
                return EConnectResponseResult.NotAuthorised;

            try
            {
                var pn = request.ParentalNagging;

                if (pn.RequestType.Equals("yourMomWantsHelpWithTheVCR"))
                {
                    var unixTime = new UnixTime();

                    // The first eight characters of RequestId are read as a hexadecimal count of
                    // seconds; for example, "0000003c" gives 60. An id shorter than eight
                    // characters or with non-hex characters throws and returns Unknown.
                    var requestTimeUtc = unixTime.AddSeconds(Convert.ToInt32(pn.RequestId[..8], 16));
                    // The cutoff is 90 minutes back.
                    var cutoffUtcTime = DateTime.UtcNow.AddMinutes(-90);
                    
                    // Only the first inner request's type is checked, so later requests in the
                    // batch do not affect the result.
                    if (RequestIsTooOld(request?.Request.Requests.FirstOrDefault()?.Type!, requestTimeUtc, cutoffUtcTime))
                        return EConnectResponseResult.RequestTooOld;

                    return EConnectResponseResult.ResponseOkay;
                }
            }
            catch (JsonException ex)
            {
                _log.LogError($"[Thread id: {Thread.CurrentThread.Name}] Could not parse Invalid JSON. Error: {ex}");
                return EConnectResponseResult.ResponseMalformed;
            }
            catch (Exception ex)
            {
                _log.LogError($"Unexpected error: {ex}");
                return EConnectResponseResult.Unknown;
            }

            return EConnectResponseResult.ResponseOkay;

        }

        private bool RequestIsTooOld(string requestType, DateTime requestUtcTime, DateTime cutoffUtcTime)
        {
            if (requestUtcTime < cutoffUtcTime)
            {

                // The match is exact and case-sensitive, so an old request of any other type is
                // still reported as okay.
                var lateableRequests = new[] { "getpatients", "doctors", "appointmentsfreeslotsforbranch", "locations", "appointmenttypes", "professions", "allappointments" };

                if (lateableRequests.Contains(requestType))
                    return true;
            }

            return false;
        }
    }
}
