/*
 * Logs on through a COM object created from a fixed CLSID and returns the session id on success or
 * null on any failure. InitializeWithID runs first with the credentials' connection fields and
 * supplies the login id that Logon needs. Error text or a rejected outcome from it throws, and the
 * catch below turns every exception into null.
 */
using EM_PACC;
using JalteZa.Contracts;
using JalteZa.Models;
using PmsAdapters.Exceptions;
using System;
using System.Runtime.InteropServices;

namespace JalteZa.Services;

public sealed class EmisActivatorService : IActivatorService
{
    public string? Authorise(dynamic credentials)
    {
        try
        {
            // The credentials must really be EmisAuth at runtime. Any other type throws
            // InvalidCastException, which ends in null.
            EmisAuth auth = (EmisAuth)credentials;
            //Setup vars to pass in and out
            object? cdb = null, productName = null, version = null, loginId = null,
            initialiseError = null, initialiseOutcome = null, initialiseSessionId = null;
            object? sessionId = null, logonError = null, logonOutcome = null;
            PatientAccessEMISWebV4_1 patientAccessEMISWebV41 = (PatientAccessEMISWebV4_1)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("B8AAC236-DD63-4F43-8058-0843B6F14E0B")));
            patientAccessEMISWebV41.InitializeWithID(2, auth.Ip, auth.Uci, auth.VolumeGroup, auth.Db,
                auth.SupplierId, out cdb, out productName, out version,
                out loginId, out initialiseError, out initialiseOutcome, out initialiseSessionId);

            string? errorMessage = (string?)initialiseError;
            if (!string.IsNullOrEmpty(errorMessage))
                throw new PmsAuthenticationException(errorMessage);
            // Only outcomes 1 and 4 let logon go ahead. For example, an outcome of "2" parses to 2
            // and throws. An outcome that does not parse as an integer skips this check.
            if (int.TryParse(initialiseOutcome.ToString(), out int initializeResult) && initializeResult != 1 && initializeResult != 4)
                throw new PmsAuthenticationException($"Initialise request failed with status: {initialiseOutcome}");

            patientAccessEMISWebV41.Logon((string)loginId, auth.Username, auth.Password, out sessionId, out logonError, out logonOutcome);
            // The error checked here is the one InitializeWithID set; Logon's own error output is
            // not read.
            if (!string.IsNullOrEmpty((string?)initialiseError))
                return null;
            // Here only outcome 1 counts as success. Text that does not parse as an integer falls
            // through to return the session id.
            if (int.TryParse(logonOutcome.ToString(), out int logonResult) && logonResult != 1)
                return null;

            return (string?)sessionId;
        }
        catch (Exception ex)
        {
            return null;
        }
    }
}
