/*
 * Contract for a service whose startup runs asynchronously through the returned Task.
 */
using System.Threading.Tasks;

namespace Shared.Core.Contracts;

public interface IServiceBase
{
    Task Start();
}
