/*
 * Base for background device tasks, each identified by a fresh GUID. Each subclass supplies the
 * running Task, while this class tracks state and progress and renders them as XML. GetQueryResult
 * returns an error document once the task has faulted and the subclass's QueryContent otherwise.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ElmeTia.Model.HTTPSServer
{
    public abstract class DeviceTaskBase : EventArgs
    {
        protected abstract Task task { get; }

        public Guid GUID { get; }

        public TaskState State { get; protected set; }

        public int ProgressPercentage { get; protected set; }

        public virtual bool IsCompleted => task.IsCompleted;

        public bool IsFaulted => task.IsFaulted;

        public AggregateException Exception => task.Exception;

        public DeviceTaskBase()
        {
            GUID = Guid.NewGuid();
            ProgressPercentage = 0;
            State = TaskState.PreparingTask;
        }

        public void Dispose()
        {
            // Task.Dispose throws if the task has not finished, so this is usable only after the
            // task completes.
            task.Dispose();
        }

        public string GetQueryResult()
        {
            return IsFaulted ? ExceptionContent() : QueryContent();
        }

        protected virtual string ExceptionContent()
        {
            // Exception is the task's AggregateException, and the client sees its first inner
            // exception's message; State is whatever was last set before the fault.
            return new XDocument(
                        new XElement("Root",
                            new XElement("TaskState", (int)State),
                            new XElement("Message", Exception.InnerException.Message)))
                    .ToString();
        }

        /// <summary>
        /// Callback for child classes since sftp calls back with events
        /// </summary>
        /// <param name="state">Current state as reported by SFTPManager</param>
        protected void UploadStateChanged(TaskState state) => State = state;

        protected virtual string QueryContent()
        {
            //Tag is dynamic, so we have to build the query at time of inquire
            return new XDocument(
                        new XElement("Root",
                            new XElement("TaskState", (int)State),
                            new XElement("ProgressPercentage", ProgressPercentage)))
                    .ToString();
        }
    }
}
