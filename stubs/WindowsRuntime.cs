// Stand-in for the WinRT types StartupManager uses (from Microsoft.Windows.SDK.Contracts on
// Windows, which NuGet here does not serve): a startup task that keeps its state in memory and
// whose operations complete at once, and an app instance that was not activated by Windows.
// Only the members StartupManager calls.
using System.Collections.Generic;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error
    }

    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }
        TResult GetResults();
    }

    internal sealed class CompletedOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly TResult m_result;

        public CompletedOperation(TResult result)
        {
            m_result = result;
        }

        public AsyncStatus Status
        {
            get { return AsyncStatus.Completed; }
        }

        public TResult GetResults()
        {
            return m_result;
        }
    }
}

namespace Windows.ApplicationModel.Activation
{
    public enum ActivationKind
    {
        Launch = 0,
        StartupTask = 1020
    }

    public interface IActivatedEventArgs
    {
        ActivationKind Kind { get; }
    }
}

namespace Windows.ApplicationModel
{
    public enum StartupTaskState
    {
        Disabled,
        DisabledByUser,
        Enabled,
        DisabledByPolicy,
        EnabledByPolicy
    }

    public sealed class StartupTask
    {
        private static readonly Dictionary<string, StartupTask> s_tasks = new Dictionary<string, StartupTask>();

        private StartupTask()
        {
            State = StartupTaskState.Disabled;
        }

        public StartupTaskState State { get; private set; }

        public static IAsyncOperation<StartupTask> GetAsync(string taskId)
        {
            lock (s_tasks)
            {
                StartupTask task;
                if (!s_tasks.TryGetValue(taskId, out task))
                {
                    task = new StartupTask();
                    s_tasks[taskId] = task;
                }
                return new CompletedOperation<StartupTask>(task);
            }
        }

        /// <summary>
        /// As on Windows, a task the user or a policy turned off stays off.
        /// </summary>
        public IAsyncOperation<StartupTaskState> RequestEnableAsync()
        {
            if (State == StartupTaskState.Disabled) State = StartupTaskState.Enabled;
            return new CompletedOperation<StartupTaskState>(State);
        }

        public void Disable()
        {
            if (State == StartupTaskState.Enabled) State = StartupTaskState.Disabled;
        }
    }

    public static class AppInstance
    {
        /// <summary>
        /// Null: nothing here is started by Windows' activation.
        /// </summary>
        public static IActivatedEventArgs GetActivatedEventArgs()
        {
            return null;
        }
    }
}
