/*
 * Base class for resources that can be removed once and pass that removal on to registered child
 * resources. The first Remove call creates the completion task and raises Removing. Later calls
 * return that same task. After all children finish removing, the task completes, Removed is raised
 * and Dispose runs. BindToSession ties removal to a session ending.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Resources
{
    public abstract class Resource : RPCLifeTimeAwareInstance, IResource
    {
        #region Constructors

        protected Resource(string id = null)
        {
            Id = id;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers a child to be removed with this resource. A child added after removal has
        /// started is removed at once, because the child list has already been read by then.
        /// </summary>
        public void AddResourceToRemove(IResource child)
        {
            if (child is null)
            {
                return;
            }

            lock (ResourceRemoveSyncRoot)
            {
                if (IsRemovingResource)
                {
                    child.Remove();
                    return;
                }

                childResource.Add(child);
            }
        }

        public void RemoveResourceToRemove(IResource child)
        {
            if (child is null)
            {
                return;
            }

            lock (ResourceRemoveSyncRoot)
            {
                childResource.Remove(child);
            }
        }

        /// <summary>
        /// Dispose starts or joins removal and waits for it. A faulted removal is swallowed here
        /// because the task already carries the error. OnResourceRemoved calls Dispose again, so
        /// overrides must handle repeated calls.
        /// </summary>
        public override void Dispose()
        {
            var removeTask = Remove();
            try
            {
                removeTask.GetAwaiter().GetResult();
            }
            catch (Exception) when (removeTask.IsFaulted)
            {
                // The failure is reported through the task returned by Remove.
            }
            base.Dispose();
        }

        public void BindToSession(ISession session)
        {
            // Each handler detaches the other, so whichever fires first, the session no longer
            // holds this resource.
            void RemovedHandler(IResource resource)
            {
                session.SessionEnding -= SessionHandler;
            }

            void SessionHandler()
            {
                Removed -= RemovedHandler;
                session.SessionEnding -= SessionHandler;

                _ = Remove();
            }

            Removed += RemovedHandler;
            session.SessionEnding += SessionHandler;
        }

        public Task Remove()
        {
            lock (ResourceRemoveSyncRoot)
            {
                // The first call wins; Removing is raised only once, inside the lock.
                if (removedTaskCompletionSource is object)
                {
                    return removedTaskCompletionSource.Task;
                }

                removedTaskCompletionSource = new TaskCompletionSource<object>();
                Removing?.Invoke(this);
            }

            // Removing the children happens outside the lock, so child handlers that call back
            // into this resource cannot deadlock on it.
            OnRemoveResource().ContinueWith(OnResourceRemoved);
            return removedTaskCompletionSource.Task;
        }

        protected virtual Task OnRemoveResource()
        {
            // Takes a snapshot of the children and removes them all at the same time; with no
            // children, WhenAll completes at once.
            var resources = childResource.ToArray();
            return Task.WhenAll(resources.Select(x => x.Remove()).ToArray());
        }

        private void OnResourceRemoved(Task task)
        {
            try
            {
                if (task.Exception is not null)
                {
                    removedTaskCompletionSource.TrySetException(task.Exception);
                    return;
                }

                removedTaskCompletionSource.TrySetResult(null);
            }
            finally
            {
                Removed?.Invoke(this);
                Dispose();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True from the first Remove call onward, including after removal has finished.
        /// </summary>
        protected bool IsRemovingResource
        {
            get
            {
                lock (ResourceRemoveSyncRoot)
                {
                    return removedTaskCompletionSource is object;
                }
            }
        }

        public string Id { get; protected set; }

        public event ResourceRemovedEventHandler Removed;

        public event ResourceRemovedEventHandler Removing;

        public IResource[] ResourcesToRemove
        {
            get
            {
                lock (ResourceRemoveSyncRoot)
                {
                    return childResource.ToArray();
                }
            }
        }

        #endregion

        #region Variables

        private TaskCompletionSource<object> removedTaskCompletionSource;

        private readonly List<IResource> childResource = new List<IResource>();

        protected readonly object ResourceRemoveSyncRoot = new object();

        #endregion
    }
}
