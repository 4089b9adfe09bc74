using CertLib;
using EventId = CertLib.BrivivelLog.EventId;

namespace DALib
{
    /// <summary>
    /// What a task ends with.
    /// </summary>
    public class TaskResult
    {
        public TaskResult(TaskDisposition disposition, EventId eventId, string message)
        {
            Disposition = disposition;
            EventId = eventId;
            Message = message;
        }

        public TaskDisposition Disposition { get; private set; }
        public EventId EventId { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// The base of the tasks that a caller runs in turn.
    /// </summary>
    public abstract class DALibBaseTask
    {
        protected MachineState m_State = new MachineState();

        public abstract string TaskName { get; }
        public abstract string TaskDescription { get; }

        protected abstract TaskResult DoTask();

        /// <summary>
        /// Runs the task and gives its result.
        /// </summary>
        public TaskResult Run()
        {
            return DoTask();
        }

        protected TaskResult EndTaskContinue(EventId eventId, string message)
        {
            return new TaskResult(TaskDisposition.TaskContinue, eventId, message);
        }

        protected TaskResult EndTaskStop(EventId eventId, string message)
        {
            return new TaskResult(TaskDisposition.TaskStop, eventId, message);
        }
    }
}
