/*
 * Puts Task.Delay and Task.Run behind an interface, so delays and background work can be replaced.
 */
using System;
using System.Threading.Tasks;

namespace MvaAppShared
{
    public interface ITaskService
    {
        Task Delay(int milliseconds);
        Task Delay(uint milliseconds);
        Task Run(Action action);
    }

    public class TaskService : ITaskService
    {
        public Task Delay(int milliseconds) => Task.Delay(milliseconds);

        /// <summary>
        /// uint has no implicit conversion to int, so this overload goes through TimeSpan.
        /// </summary>
        public Task Delay(uint milliseconds) => Task.Delay(TimeSpan.FromMilliseconds(milliseconds));

        public Task Run(Action action) => Task.Run(action);
    }
}
