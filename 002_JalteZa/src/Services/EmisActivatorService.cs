using EM_PACC;
using JalteZa.Contracts;
using JalteZa.Models;
using PmsAdapters.Exceptions;
using System;
using System.Runtime.InteropServices;

namespace JalteZa.Services;

/// <summary>
/// Activates an EMIS link through a COM object created from its class id, returning the logon id or
/// null on any failure.
/// </summary>
public sealed class EmisActivatorService : IActivatorService
{
    public string? Authorise(dynamic credentials)
    {
        try
        {
            EmisAuth auth = (EmisAuth)credentials;
            //Setup vars to pass in and out
            object? pvarDBIDOut = null, pbstrGIUIDOut = null, pvarIntegracionStatus = null, pbstrUidOut = null,
            pvarErrorMessage = null, piStackHeightOut = null, pbstrError = null;
            object? pbstrLogonIdOut = null, pvarLogonDBIDOut = null, pvarLogonStatus = null;
            PatientAccessEMISWebV4_1 patientAccessEMISWebV41 = (PatientAccessEMISWebV4_1)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("B8AAC236-DD63-4F43-8058-0843B6F14E0B")));
            patientAccessEMISWebV41.InitializeWithID(2, credentials.Ip, credentials.Uci, credentials.VolumeGroup, credentials.Db,
                credentials.SupplierId, out pvarDBIDOut, out pbstrGIUIDOut, out pvarIntegracionStatus,
                out pbstrUidOut, out pvarErrorMessage, out piStackHeightOut, out pbstrError);

            string? errorMessage = (string?)pvarErrorMessage;
            if (!string.IsNullOrEmpty(errorMessage))
                throw new PmsAuthenticationException(errorMessage);
            // Initialise statuses 1 and 4 both count as success; any other number fails, while a
            // status that does not parse as an integer is let through.
            if (int.TryParse(piStackHeightOut.ToString(), out int initializeResult) && initializeResult != 1 && initializeResult != 4)
                throw new PmsAuthenticationException($"Initialise request failed with status: {piStackHeightOut}");

            patientAccessEMISWebV41.Logon((string)pbstrUidOut, credentials.Username, credentials.Password, out pbstrLogonIdOut, out pvarLogonDBIDOut, out pvarLogonStatus);
            // The error message checked here is the one set by InitializeWithID, since Logon takes
            // no error output.
            if (!string.IsNullOrEmpty((string?)pvarErrorMessage))
                return null;
            // Only logon status 1 yields the logon id; a status that does not parse as an integer
            // falls through to return it.
            if (int.TryParse(pvarLogonStatus.ToString(), out int logonResult) && logonResult != 1)
                return null;

            return (string?)pbstrLogonIdOut;
        }
        catch (Exception ex)
        {
            // Every failure, including the thrown authentication exceptions, ends as null.
            return null;
        }
    }
}
