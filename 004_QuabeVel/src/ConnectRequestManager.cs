/*
 * Closes RequestManagerBase over ConnectRequestOffspringIndulgence and adds no members of its own.
 */
using QuabeVel.Models;
using Shared.Core;

namespace QuabeVel
{
    public class ConnectRequestManager : RequestManagerBase<ConnectRequestOffspringIndulgence>
    {
    }
}
