using System.Threading;

namespace GarmeVan.ScreenReader.Utility
{
    /// <summary>
    /// Defines the options that pertain to the behaviour of the <see cref="SingleTaskContainer.Run"/> method.
    /// </summary>
    public sealed class SingleTaskContainerRunOptions
    {
        /// <summary>
        /// An external cancellation token that will pass any cancellation requests to the task being queued.
        /// </summary>
        public CancellationToken CancellationToken;

        private bool? returnRunningTaskIfNotFree;
        /// <summary>
        /// Indicates that a new task should not be started when the current task has not finished.
        /// </summary>
        public bool? ReturnRunningTaskIfNotFree
        {
            get
            {
                return this.returnRunningTaskIfNotFree;
            }
            set
            {
                this.returnRunningTaskIfNotFree = value;
            }
        }

        /// <summary>
        /// If the current task has not finished and was started with an argument equal to this one, no new task will be started.
        /// Default: <c>null</c>.
        /// </summary>
        private object returnRunningTaskIfEqual;

        public object ReturnRunningTaskIfEqual
        {
            get
            {
                return this.returnRunningTaskIfEqual;
            }
            set
            {
                this.returnRunningTaskIfEqual = value;
            }
        }
    } // class SingleTaskContainerRunOptions
} // namespace
