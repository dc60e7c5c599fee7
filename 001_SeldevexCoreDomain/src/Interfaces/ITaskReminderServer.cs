/*
 * Starts and stops a task reminder server, each as an asynchronous operation.
 */
using System.Threading.Tasks;

namespace Seldevex.Core.Domain.Interfaces;

public interface ITaskReminderServer
{
    Task StartAsync();
    Task StopAsync();
}
