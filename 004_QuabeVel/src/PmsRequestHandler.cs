/*
 * Dispatches one incoming request by its Type string to the matching IPmsWorker call, then wraps
 * the outcome in a response envelope tagged with the request's ID. HandleRequest runs the worker.
 * The five lookup types return their records, or null once a failure has been logged and emitted.
 * The four patient update types return a single IntegrationResponse whose Status shows whether the
 * worker call threw. BlockRequest walks the same Type values without calling the worker, emitting
 * the same error codes and returning null or a failed IntegrationResponse. In both methods an
 * unknown type gets a RequestNotSupportedResponse rather than null.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using PmsAdapters.Contracts;
using PmsAdapters.Enums;
using PmsAdapters.Models;
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Models;
using Shared.Core;
using Shared.Core.Extensions;

namespace QuabeVel
{
    public class PmsRequestHandler
    {
        /// <summary>
        /// Each outcome is logged at several levels: Information on entry, Critical for the success
        /// line, Error with the exception message, and Debug with the full exception text including
        /// the stack trace.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Failures are reported with Emit and successes with Resolve, each keyed by one of three
        /// codes (data request, arrival and patient fileback), so a later success is reported under
        /// the same code as an earlier failure.
        /// </summary>
        private readonly IErrorEmitter _errorEmitter;

        /// <summary>
        ///     Map a JSON request to the correct PMS integration function.
        /// </summary>
        /// <param name="logger">ILogger object.</param>
        /// <param name="errorEmitter">IErrorEmitter object.</param>
        public PmsRequestHandler(ILogger logger, IErrorEmitter errorEmitter)
        {
            _logger = logger;
            _errorEmitter = errorEmitter;
        }

        /// <summary>
        ///     Handle the request payload and return a response object.
        /// </summary>
        /// <param name="request">Request object.</param>
        /// <param name="worker">IPmsWorker object.</param>
        /// <returns>Returns a ConnectResponse containing the request result.</returns>
        public ConnectRequestOffspringIndulgence HandleRequest(Request request, IPmsWorker worker)
        {
            //Object to hold all possible request result types
            object requestResult = null;

            // Only the four update cases use this. Each builds it with success values before
            // calling the worker and overwrites Status and Details in its catch, so the returned
            // object reflects whether that call threw.
            IntegrationResponse pmsUpdateResult = null;

            //Generic error message
            var errorMessage = "Failed to fetch data.";

            //Get an array containing only the ID
            var ids = request.Ids?.Length > 0 ? request.Ids : Array.Empty<string>();

            // Type is compared as exact, case-sensitive strings, so "Locations" or a null Type
            // falls through to default and gets a not-supported response.
            switch (request.Type)
            {
                // Each lookup case follows one pattern: log, call the worker, log the count and
                // Resolve the data error code, then wrap the array. Any throw in the try,
                // including reading Length when the worker returns null, ends the whole call with
                // null.
                case "locations":

                    _logger.LogInformation($"Processing request for locations. RequestID={request.RequestID}.");

                    // The local's name becomes the property name of the anonymous wrapper built
                    // after the try, so renaming locations changes the key under which the records
                    // are returned.
                    Location[] locations = Array.Empty<Location>();

                    try
                    {
                        locations = worker.GetLocations(ids);

                        _logger.LogCritical($"{locations.Length} location records retrieved. RequestID={request.RequestID}.");
                        // Resolve is reached only after the worker returned and the count was
                        // logged, so the data request error code is resolved on success alone.
                        _errorEmitter.Resolve(EErrorCodes.PmsDataRequestFailed);
                    }
                    catch (Exception e)
                    {
                        // The full exception, with inner exceptions and stack trace, goes to Debug
                        // only; the Error line below carries just the message.
                        _logger.LogDebug(e.ToString());
                        _logger.LogError($"{errorMessage} Exception={e.Message}");
                        // The emitted exception carries only the generic text, not the worker's
                        // exception; the request ID and type travel in the detail string instead.
                        _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=locations");
                        // Returning null skips the envelope, so the caller gets no response object
                        // for a failed lookup. The update cases below still return a failed
                        // IntegrationResponse instead.
                        return null;
                    }

                    //Object to contain result will be sent back to connect app
                    requestResult = new { locations };

                    break;

                // The Type here is getpatients, but the emitted detail labels it
                // RequestType=patients, and the result key is patientDemographics from the local's
                // name.
                case "getpatients":

                    _logger.LogInformation($"Processing request for patients. RequestID={request.RequestID}.");

                    PatientDemographics[] patientDemographics = Array.Empty<PatientDemographics>();

                    try
                    {
                        // This uses the same normalised ids array as the other lookups. With no
                        // Ids on the request, the worker receives an empty array, and what it
                        // returns for that is decided by the worker.
                        patientDemographics = worker.GetPatients(ids);

                        _logger.LogCritical($"{patientDemographics.Length} patient records retrieved. RequestID={request.RequestID}.");
                        _errorEmitter.Resolve(EErrorCodes.PmsDataRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());
                        _logger.LogError($"{errorMessage} Exception={e.Message}");
                        _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=patients");
                        return null;
                    }

                    //Object to contain result will be sent back to connect app
                    requestResult = new { patientDemographics };

                    break;

                // The doctors type maps to GetClinicians and its result goes under the clinicians
                // key, while its emitted detail keeps RequestType=doctors.
                case "doctors":

                    _logger.LogInformation($"Processing request for clinicians. RequestID={request.RequestID}.");

                    Clinician[] clinicians = Array.Empty<Clinician>();

                    try
                    {
                        clinicians = worker.GetClinicians(ids);

                        _logger.LogCritical($"{clinicians.Length} clinician records retrieved. RequestID={request.RequestID}.");
                        _errorEmitter.Resolve(EErrorCodes.PmsDataRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());
                        _logger.LogError($"{errorMessage} Exception={e.Message}");
                        _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=doctors");
                        return null;
                    }
                        
                    //Object to contain result will be sent back to connect app
                    requestResult = new { clinicians };

                    break;

                // This case and appointmenttypes call worker methods that take no arguments, so
                // any Ids on the request have no effect on the result.
                case "allappointments":

                    _logger.LogInformation($"Processing request for appointments. RequestID={request.RequestID}.");

                    AppointmentSlot[] appointmentSlots = Array.Empty<AppointmentSlot>();

                    try
                    {
                        appointmentSlots = worker.GetAllAppointments();

                        _logger.LogCritical($"{appointmentSlots.Length} appointment records retrieved. RequestID={request.RequestID}.");
                        _errorEmitter.Resolve(EErrorCodes.PmsDataRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());
                        _logger.LogError($"{errorMessage} Exception={e.Message}");
                        // The detail string labels this type RequestType=appointments rather than
                        // the allappointments value that selected the case.
                        _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=appointments");
                        return null;
                    }

                    //Object to contain result will be sent back to connect app
                    requestResult = new { appointmentSlots };

                    break;

                case "appointmenttypes":

                    _logger.LogInformation($"Processing request for appointment types. RequestID={request.RequestID}.");

                    AppointmentType[] appointmentTypes = Array.Empty<AppointmentType>();

                    try
                    {
                        appointmentTypes = worker.GetAppointmentTypes();

                        _logger.LogCritical($"{appointmentTypes.Length} appointments types retrieved. RequestID={request.RequestID}.");
                        _errorEmitter.Resolve(EErrorCodes.PmsDataRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());
                        _logger.LogError($"{errorMessage} Exception={e.Message}");
                        _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=appointmenttypes");
                        return null;
                    }

                    //Object to contain result will be sent back to connect app
                    requestResult = new { appointmentTypes };

                    break;

                // Update cases build the IntegrationResponse with success values first and change
                // it only in the catch. IntegrationIds[0] is read while building it, outside the
                // try, so the request must carry at least one integration ID or this case throws
                // out of HandleRequest.
                case "arrival":

                    _logger.LogInformation($"Processing request for arrival. RequestID={request.RequestID}.");

                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "arrival",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = true,
                        Reason = 0,
                        Details = "Appointment successfully arrived.",
                        IntegrationPatientId = request.IntegrationPatientId,
                        IntegrationAppointmentId = request.IntegrationAppointmentId
                    };

                    try
                    {
                        // Both the patient and appointment IDs come from the request. On success
                        // the response keeps Status true, Reason 0 and the success Details set
                        // above.
                        worker.ArrivePatients(request.IntegrationPatientId, request.IntegrationAppointmentId);

                        _logger.LogCritical($"Successfully arrived patient for appointment. RequestId={request.RequestID}");
                        _logger.LogInformation($"Appointment details: PatientID={request.IntegrationPatientId} AppointmentID={request.IntegrationAppointmentId}.");
                        // This resolves the arrival code, not the data code, so arrival outcomes
                        // and lookup outcomes are tracked separately.
                        _errorEmitter.Resolve(EErrorCodes.PmsArrivalRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());

                        // A "Technical Error" message from one specific provider gets a message
                        // suggesting the slot may be virtual, and any other failure gets the plain
                        // arrival message. Both paths replace the generic fetch message.
                        if (worker.Provider == "EmisWeb" && e.Message == "Technical Error")
                        {
                            errorMessage = "Failed to arrive patient for appointment - this may be a virtual appointment slot, please confirm in EmisWeb.";
                        }
                        else
                        {
                            errorMessage = "Failed to arrive patient for appointment.";
                        }

                        _logger.LogError($"{errorMessage} Exception={e.Message}");
                        // The detail string adds the patient and appointment IDs so the emitted
                        // error can be matched to one appointment.
                        _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsArrivalRequestFailed, $"RequestID={request.RequestID} RequestType=arrival PatientID={request.IntegrationPatientId} AppointmentID={request.IntegrationAppointmentId}");

                        pmsUpdateResult.Status = false;
                        // A worker can supply a specific result code by storing it under the
                        // "Status" key of the exception's Data; without it, Failure is used. The
                        // cast unboxes, so the stored value must be a boxed int or an enum whose
                        // underlying type is int.
                        pmsUpdateResult.Reason = (int)(e.Data["Status"] ?? EArrivalResult.Failure);
                        // Unlike the emitted error, the returned Details carry the worker's own
                        // exception message rather than the rewritten text.
                        pmsUpdateResult.Details = e.Message;
                    }

                    // The single response goes in an array under IntegrationResponses, the wrapper
                    // shape all four update cases use.
                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };

                    break;

                // Demographics leaves Reason at its default and sets no appointment ID, but
                // IntegrationIds still needs at least one element.
                case "demographics":

                    _logger.LogInformation($"Processing request for demographic updates. RequestID={request.RequestID}.");

                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "demographics",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = true,
                        Details = "Successfully filed back patient demographic data.",
                        IntegrationPatientId = request.IntegrationPatientId
                    };

                    try
                    {
                        worker.SendDemographicUpdate(request.IntegrationPatientId, request.Demographics);

                        _logger.LogCritical($"Successfully updated patient demographics. RequestID={request.RequestID}.");
                        _logger.LogInformation($"Patient details: PatientID={request.IntegrationPatientId}.");
                        // Demographics, ctquestions and snomedupdate all report success and
                        // failure under one shared fileback error code.
                        _errorEmitter.Resolve(EErrorCodes.PmsPatientFilebackRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());
                        pmsUpdateResult.Status = false;
                        // The failure text set here is reused for the error log, the emitted
                        // exception and the returned Details, so all three match; the worker's
                        // exception message appears only in the log.
                        pmsUpdateResult.Details = "Failed to file back patient demographic data.";
                        _logger.LogError($"{pmsUpdateResult.Details} Exception={e.Message}");
                        _errorEmitter.Emit(new Exception(pmsUpdateResult.Details), EErrorCodes.PmsPatientFilebackRequestFailed, $" RequestID={request.RequestID} RequestType=demographics PatientID={request.IntegrationPatientId}");
                    }

                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };

                    break;

                // ctquestions files back CtAnswers through SendHealthUpdate, with the same error
                // code as demographics and messages that differ only in wording.
                case "ctquestions":

                    _logger.LogInformation($"Processing request for health survey responses. RequestID={request.RequestID}.");

                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "ctquestions",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = true,
                        Details = "Successfully filed back patient health data.",
                        IntegrationPatientId = request.IntegrationPatientId
                    };

                    try
                    {
                        worker.SendHealthUpdate(request.IntegrationPatientId, request.CtAnswers);

                        _logger.LogCritical($"Successfully updated patient health record. RequestID={request.RequestID}.");
                        _logger.LogInformation($"Patient details: PatientID={request.IntegrationPatientId}.");
                        _errorEmitter.Resolve(EErrorCodes.PmsPatientFilebackRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());
                        pmsUpdateResult.Status = false;
                        pmsUpdateResult.Details = "Failed to file back patient health data.";
                        _logger.LogError($"{pmsUpdateResult.Details} Exception={e.Message}");
                        _errorEmitter.Emit(new Exception(pmsUpdateResult.Details), EErrorCodes.PmsPatientFilebackRequestFailed, $"RequestID={request.RequestID} RequestType=ctquestions PatientID={request.IntegrationPatientId}");
                    }

                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };

                    break;
                // snomedupdate sends SnomedData through SendHealthUpdateV2 but uses the same
                // success and failure text as ctquestions, so only the Type field tells the two
                // responses apart.
                case "snomedupdate":
                    _logger.LogInformation($"Processing request for patient health data. RequestID={request.RequestID}.");

                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "snomedupdate",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = true,
                        Details = "Successfully filed back patient health data.",
                        IntegrationPatientId = request.IntegrationPatientId
                    };

                    try
                    {
                        worker.SendHealthUpdateV2(request.IntegrationPatientId, request.SnomedData);

                        _logger.LogCritical($"Successfully updated patient health record. RequestID={request.RequestID}.");
                        _logger.LogInformation($"Patient details: PatientID={request.IntegrationPatientId}.");
                        _errorEmitter.Resolve(EErrorCodes.PmsPatientFilebackRequestFailed);
                    }
                    catch (Exception e)
                    {
                        _logger.LogDebug(e.ToString());
                        pmsUpdateResult.Status = false;
                        pmsUpdateResult.Details = "Failed to file back patient health data.";
                        _logger.LogError($"{pmsUpdateResult.Details} Exception={e.Message}");
                        _errorEmitter.Emit(new Exception(pmsUpdateResult.Details), EErrorCodes.PmsPatientFilebackRequestFailed, $"RequestID={request.RequestID} RequestType=snomedupdate PatientID={request.IntegrationPatientId}");
                    }

                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };

                    break;
                // Any unmatched Type, null included, still returns a response. The wrapper echoes
                // the type and request ID so the caller can see which request was refused.
                default:

                    _logger.LogInformation($"Unsupported request type. RequestID={request.RequestID} RequestType={request.Type}.");

                    requestResult = new
                    {
                        RequestNotSupportedResponse = new RequestNotSupportedResponse
                        {
                            RequestType = request.Type,
                            Description = "Request type not supported by the integration.",
                            RequestId = request.RequestID,
                        }
                    };

                    break;
            }

            //Populate the object containing the request type and response data
            var response = new ConnectRequestOffspringIndulgence
            {
                OffspringIndulgence = new OffspringIndulgence
                {
                    RequestId = request.RequestID,
                    RequestType = EnumExtensions.GetDisplayValue(ERequestType.Data),
                },
                Request = requestResult
            };

            // Every non-null return uses this envelope, whose RequestType is the display value of
            // ERequestType.Data whatever the branch. The specific outcome is found only in the
            // nested Request object.
            return response;
        }

        /// <summary>
        ///     Handle the request payload and return a response object.
        /// </summary>
        /// <param name="request">Request object.</param>
        /// <param name="worker">IPmsWorker object.</param>
        /// <returns>Returns a Request Not Supported Response.</returns>
        public ConnectRequestOffspringIndulgence BlockRequest(Request request, IPmsWorker worker)
        {
            //Object to hold all possible request result types
            object requestResult = null;
    
            // Only the four update cases below build this, each with Status false, since nothing
            // is attempted.
            IntegrationResponse pmsUpdateResult = null;
    
            //Generic error message
            var errorMessage = "Failed to fetch data.";
    
            // The Type strings match HandleRequest, but the worker is never called. Each lookup
            // type logs and emits the same error code a real failure would and returns null, so
            // the result alone does not tell a blocked lookup from a failed one.
            switch (request.Type)
            {
                case "locations":
    
                    _logger.LogInformation($"Blocking request for locations. RequestID={request.RequestID}.");
    
                    // Only the generic fetch message is logged, as there is no exception to
                    // report.
                    _logger.LogError(errorMessage);
    
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=locations");

                    return null;
    
                case "getpatients":
    
                    _logger.LogInformation($"Blocking request for patients. RequestID={request.RequestID}.");
    
                    _logger.LogError(errorMessage);
    
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=patients");

                    return null;
    
                case "doctors":
    
                    _logger.LogInformation($"Blocking request for clinicians. RequestID={request.RequestID}.");
    
                    _logger.LogError(errorMessage);
    
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=doctors");

                    return null;
    
                case "allappointments":
    
                    _logger.LogInformation($"Blocking request for appointments. RequestID={request.RequestID}.");
    
                    _logger.LogError(errorMessage);
    
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=appointments");

                    return null;
    
                case "appointmenttypes":
    
                    _logger.LogInformation($"Blocking request for appointment types. RequestID={request.RequestID}.");
    
                    _logger.LogError(errorMessage);
    
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsDataRequestFailed, $"RequestID={request.RequestID} RequestType=appointmenttypes");
    
                    return null;
    
                case "arrival":
    
                    _logger.LogInformation($"Blocking request for arrival. RequestID={request.RequestID}.");

                    // This message ends in "Operation blocked.", which is what distinguishes a
                    // blocked arrival from a worker failure in HandleRequest.
                    errorMessage = "Failed to arrive patient for appointment. Operation blocked.";

                    _logger.LogError(errorMessage);
    
                    // The error is emitted before the response is built, so it is reported even if
                    // reading IntegrationIds[0] below throws. Reason is then fixed to Failure, as
                    // there is no exception Data to read.
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsArrivalRequestFailed, $"RequestID={request.RequestID} RequestType=arrival PatientID={request.IntegrationPatientId} AppointmentID={request.IntegrationAppointmentId}");
    
                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "arrival",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = false,
                        Reason = (int)EArrivalResult.Failure,
                        Details = errorMessage,
                        IntegrationPatientId = request.IntegrationPatientId,
                        IntegrationAppointmentId = request.IntegrationAppointmentId
                    };
    
                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };
    
                    break;
    
                case "demographics":
    
                    _logger.LogInformation($"Blocking request for demographic updates. RequestID={request.RequestID}.");

                    // This is the same text as the demographics catch in HandleRequest, so a
                    // blocked fileback looks the same as a failed one in the log, the emitted
                    // error and Details.
                    errorMessage = "Failed to file back patient demographic data.";
    
                    _logger.LogError(errorMessage);
    
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsPatientFilebackRequestFailed, $" RequestID={request.RequestID} RequestType=demographics PatientID={request.IntegrationPatientId}");
    
                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "demographics",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = false,
                        Details = errorMessage,
                        IntegrationPatientId = request.IntegrationPatientId
                    };
    
                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };
    
                    break;
    
                case "ctquestions":
    
                    _logger.LogInformation($"Blocking request for health survey responses. RequestID={request.RequestID}.");
    
                    // Both health types share this text, as they do in HandleRequest.
                    errorMessage = "Failed to file back patient health data.";
    
                    _logger.LogError(errorMessage);
    
                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsPatientFilebackRequestFailed, $"RequestID={request.RequestID} RequestType=ctquestions PatientID={request.IntegrationPatientId}");
    
                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "ctquestions",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = false,
                        Details = errorMessage,
                        IntegrationPatientId = request.IntegrationPatientId
                    };
    
                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };
    
                    break;
                case "snomedupdate":

                    _logger.LogInformation($"Blocking request for patient health data. RequestID={request.RequestID}.");

                    errorMessage = "Failed to file back patient health data.";

                    _logger.LogError(errorMessage);

                    _errorEmitter.Emit(new Exception(errorMessage), EErrorCodes.PmsPatientFilebackRequestFailed, $"RequestID={request.RequestID} RequestType=snomedupdate PatientID={request.IntegrationPatientId}");

                    //Define response object to be processed before converting to JSON
                    pmsUpdateResult = new IntegrationResponse
                    {
                        Type = "snomedupdate",
                        IntegrationId = request.IntegrationIds[0],
                        RequestId = request.RequestID,
                        Status = false,
                        Details = errorMessage,
                        IntegrationPatientId = request.IntegrationPatientId
                    };

                    requestResult = new
                    {
                        IntegrationResponses = new[]
                        {
                            pmsUpdateResult
                        }
                    };

                    break;
                // Unsupported types are answered exactly as in HandleRequest, so blocking changes
                // nothing for them.
                default:
    
                    _logger.LogInformation($"Unsupported request type. RequestID={request.RequestID} RequestType={request.Type}.");
    
                    requestResult = new
                    {
                        RequestNotSupportedResponse = new RequestNotSupportedResponse
                        {
                            RequestType = request.Type,
                            Description = "Request type not supported by the integration.",
                            RequestId = request.RequestID,
                        }
                    };
    
                    break;
            }
    
            //Populate the object containing the request type and response data
            var response = new ConnectRequestOffspringIndulgence
            {
                OffspringIndulgence = new OffspringIndulgence
                {
                    RequestId = request.RequestID,
                    RequestType = EnumExtensions.GetDisplayValue(ERequestType.Data),
                },
                Request = requestResult
            };
    
            // The result is wrapped in the same Data-typed envelope as HandleRequest results,
            // keyed by the request ID.
            return response;
        }
    }
}
