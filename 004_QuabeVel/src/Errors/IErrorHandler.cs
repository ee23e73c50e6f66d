/*
 * Keeps the list of raised errors and checks resolutions against it.
 */
using QuabeVel.Models;

namespace QuabeVel.Errors;

public interface IErrorHandler
{
    MivabexServicesError[] ErrorList { get; }

    void CheckResolve(ResolvedError resolve);

    void Raise(MivabexServicesError error);
}
