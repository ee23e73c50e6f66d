/*
 * Builds service errors from exceptions and raises them, along with resolution notices, through
 * two events that ErrorHandler subscribes to. Each Emit overload fills in defaults and passes on.
 * With no expiry given, the error lasts ErrorExpiryLimitMinutes from now in UTC, and a number of
 * minutes is turned into an absolute UTC time. The innermost overloads add a new Guid, the current
 * service ID, the exception's message and stack trace (empty if null), and the PMS ID when the
 * session has one. The Resolve overloads fan out per code or per record to the single-record
 * Resolve.
 */
using System;
using QuabeVel.Constants;
using QuabeVel.Contracts;
using QuabeVel.Enums;
using QuabeVel.Models;

namespace QuabeVel.Errors;

public sealed class ErrorEmitter : IErrorEmitter
{
	private readonly LanvaRia _serviceManager;
	private readonly ISessionManager _sessionManager;
	/// <summary>
	/// Initialised to null! but raised with ?.Invoke, so emitting with no subscriber does nothing.
	/// </summary>
	public event EventHandler<MivabexServicesError> ErrorEmitted = null!;
	public event EventHandler<ResolvedError> Resolved = null!;

	public ErrorEmitter(LanvaRia serviceManager, ISessionManager sessionManager)
	{
		// Construction is refused when there is no current service, because every error and
		// resolution carries CurrentServiceID.
		if (serviceManager.CurrentService is null)
		{
			throw new ArgumentNullException("Service must have an identifier");
		}
		_serviceManager = serviceManager;
		_sessionManager = sessionManager;
	}

	public void Emit(Exception ex, EErrorCodes code)
	{
		Emit(ex, code, Project.ErrorExpiryLimitMinutes);
	}

	public void Emit(Exception ex, EErrorCodes code, int expiryMinutes)
	{
		var create = DateTime.UtcNow;
		// For example, expiryMinutes 30 at 10:00 UTC gives an expiry of 10:30 UTC.
		Emit(ex, code, create.AddMinutes(expiryMinutes));
	}

	public void Emit(Exception ex, EErrorCodes code, DateTime expiry)
	{
		var pmsID = _sessionManager.PmsSettings?.ID;
		// A null or empty PMS ID leaves appointmentSystemID unset.
		if (!string.IsNullOrEmpty(pmsID))
		{
			Emit(new MivabexServicesError(Guid.NewGuid(), _serviceManager.CurrentServiceID, ex.Message, ex.StackTrace ?? string.Empty, code, expiry, appointmentSystemID: pmsID));
		}
		else
		{
			Emit(new MivabexServicesError(Guid.NewGuid(), _serviceManager.CurrentServiceID, ex.Message, ex.StackTrace ?? string.Empty, code, expiry));
		}
	}

	public void Emit(Exception ex, EErrorCodes code, string meta)
	{
		Emit(ex, code, Project.ErrorExpiryLimitMinutes, meta);
	}

	public void Emit(Exception ex, EErrorCodes code, int expiryMinutes, string meta)
	{
		var create = DateTime.UtcNow;
		Emit(ex, code, create.AddMinutes(expiryMinutes), meta);
	}

	public void Emit(Exception ex, EErrorCodes code, DateTime expiry, string meta)
	{
		var pmsID = _sessionManager.PmsSettings?.ID;
		if (!string.IsNullOrEmpty(pmsID))
		{
			Emit(new MivabexServicesError(Guid.NewGuid(), _serviceManager.CurrentServiceID, ex.Message, ex.StackTrace ?? string.Empty, code, expiry, meta, pmsID));
		}
		else
		{
			Emit(new MivabexServicesError(Guid.NewGuid(), _serviceManager.CurrentServiceID, ex.Message, ex.StackTrace ?? string.Empty, code, expiry, meta));
		}
	}

	public void Emit(MivabexServicesError error)
	{
		ErrorEmitted?.Invoke(this, error);
	}

	/// <summary>
	/// A resolution carries only the code and the current service; ErrorHandler matches on those
	/// two fields.
	/// </summary>
	public void Resolve(EErrorCodes code)
	{
		Resolve(new ResolvedError
		{
			Code = code,
			ServiceID = _serviceManager.CurrentServiceID
		});
	}

	public void Resolve(EErrorCodes[] codes)
	{
		foreach (var code in codes)
		{
			Resolve(code);
		}
	}

	public void Resolve(ResolvedError[] resolvedErrors)
	{
		foreach (var resolvedError in resolvedErrors)
		{
			Resolve(resolvedError);
		}
	}

	public void Resolve(ResolvedError resolvedError)
	{
		Resolved?.Invoke(this, resolvedError);
	}
}
