using System;
using System.Threading.Tasks;

namespace AcaPreparer
{
    public static class TaskHandler
    {
        /// <summary>
        /// A task for the action, not yet started: the caller adds its continuations and then starts it.
        /// </summary>
        public static Task CreateTask(Action action)
        {
            return new Task(action);
        }
    }
}
