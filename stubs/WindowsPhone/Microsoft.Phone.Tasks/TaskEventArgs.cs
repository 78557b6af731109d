// Stand-in for Microsoft.Phone.Tasks.TaskEventArgs and TaskResult: how a chooser task ended.
using System;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(TaskResult taskResult) { TaskResult = taskResult; }

        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }
}
