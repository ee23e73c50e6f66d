/*
 * Pairs two Windows service states, each a ServiceControllerStatus value.
 */
using System.ServiceProcess;

namespace Shared.Core.Models;

public class ServiceStatusSummary
{
    public ServiceControllerStatus QuabeVel { get; set; }

    public ServiceControllerStatus TeamViewer { get; set; }
}
