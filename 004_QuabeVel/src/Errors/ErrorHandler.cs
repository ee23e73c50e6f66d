/*
 * Keeps the current list of service errors, fed by an IErrorEmitter's events. Raising an error
 * replaces any earlier one with the same code and service ID. Resolving marks the first match as
 * resolved with a UTC time. Reading ErrorList prunes expired entries and returns only those still
 * live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeVel.Models;

namespace QuabeVel.Errors;

public sealed class ErrorHandler : IErrorHandler
{
	public MivabexServicesError[] ErrorList
	{
		get
		{
			_errorList = _errorList.Where(err => err.Expiry > DateTime.UtcNow).ToList();
			return _errorList.ToArray();
		}
	}

	private List<MivabexServicesError> _errorList = new();

	public ErrorHandler(IErrorEmitter errorEmitter)
	{

		errorEmitter.ErrorEmitted += (object? sender, MivabexServicesError e) =>
		{
			Raise(e);
		};

		errorEmitter.Resolved += (object? sender, ResolvedError error) =>
		{
			CheckResolve(error);
		};
	}

	public void Raise(MivabexServicesError error)
	{
		_errorList = _errorList.Where(err => err.Code != error.Code || err.ServiceID != error.ServiceID).ToList();
		_errorList.Add(error);
	}

	public void CheckResolve(ResolvedError resolve)
	{
		// Resolved errors stay in the list, flagged, until they expire.
		var error = _errorList.FirstOrDefault(err => err.Code == resolve.Code && err.ServiceID == resolve.ServiceID);
		if (error is not null)
		{
			error.Resolved = true;
			error.ResolvedAt = DateTime.UtcNow;
		}
	}
}
