/*
 * Contract for reporting errors by code and clearing them by code. Emit overloads add an expiry,
 * given as a time or a number of minutes, and optional meta text, and two events let listeners
 * follow raised and resolved errors.
 */
using QuabeVel.Enums;
using QuabeVel.Models;

namespace QuabeVel.Errors
{
    public interface IErrorEmitter
    {
        event EventHandler<MivabexServicesError> ErrorEmitted;
        event EventHandler<ResolvedError> Resolved;

        void Emit(Exception ex, EErrorCodes code);
        void Emit(Exception ex, EErrorCodes code, DateTime expiry);
        void Emit(Exception ex, EErrorCodes code, int expiryMinutes);
        void Emit(MivabexServicesError error);
        void Emit(Exception ex, EErrorCodes code, string meta);
        void Emit(Exception ex, EErrorCodes code, int expiryMinutes, string meta);
        void Emit(Exception ex, EErrorCodes code, DateTime expiry, string meta);
        void Resolve(EErrorCodes code);
        void Resolve(EErrorCodes[] codes);
        void Resolve(ResolvedError error);
        void Resolve(ResolvedError[] errors);
    }
}
