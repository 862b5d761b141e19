/*
 * Base for dialogs that keep visible and closed flags under syncRoot and signal a front end
 * through the ShouldShow, ShouldActivate, ShouldHide and ShouldClose events. ShowInternal either
 * shows or activates the dialog and returns the close task either way. CloseInternal runs once: it
 * completes that task with the result, completes the pending hidden task and removes the resource.
 * Hiding completes the current WhenHidden task and starts a new one. Removing the resource first
 * closes the dialog with default(TDialogResult).
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Resources;

#endregion

namespace GarmeVan.Modules.UI.Dialogs.Base
{
    public abstract class DialogBase<TDialogResult> : Resource, IDialog
    {
        /// <summary>
        /// Static in a generic class, so each closed type such as DialogBase&lt;object&gt; has its
        /// own counter; ids take the form type[n].
        /// </summary>
        private static readonly IdIntValue idValue = new IdIntValue(0);

        protected readonly GarmeVanConfig config;
        private bool isClosed;

        private bool isVisible;
        private readonly string type;
        private readonly TaskCompletionSource<TDialogResult> onClosedSource = new TaskCompletionSource<TDialogResult>();
        /// <summary>
        /// Replaced after every hide, unlike the close source, which completes once.
        /// </summary>
        private TaskCompletionSource<object?> onHiddenSource = new TaskCompletionSource<object?>();

        // Just for locking
        protected readonly object syncRoot = new object();

        protected DialogBase(string dialogTypeName, GarmeVanConfig config) : base(GetId(dialogTypeName))
        {
            this.type = dialogTypeName;
            this.config = config;
        }

        public event DialogEventHandler? ShouldShow;

        public event DialogEventHandler? ShouldActivate;

        public event DialogEventHandler? ShouldClose;

        public virtual void Activate()
        {
            lock (this.syncRoot)
            {
                if (!this.isVisible)
                {
                    return;
                }

                // Raised while holding the lock, so show, hide and close wait until handlers
                // return.
                this.ShouldActivate?.Invoke(this);
            }
        }

        public Task WhenClosed()
        {
            return this.onClosedSource.Task;
        }

        protected override Task OnRemoveResource()
        {
            var result = default(TDialogResult); // it was not set so it's the default value of TDialogResult
            // Ensures WhenClosed waiters finish when the resource is removed; if the dialog is
            // already closed this returns at once.
            this.CloseInternal(result);

            return base.OnRemoveResource();
        }

        public bool IsVisible
        {
            get
            {
                lock (this.syncRoot)
                {
                    // A hidden or closed dialog reports false.
                    return this.isVisible && !this.isClosed;
                }
            }
        }

        public virtual string Type => this.type;

        public string Name => this.GetType().Name;

        public virtual bool IsElectron => true;

        private static string GetId(string type)
        {
            var id = idValue.Next;
            return $"{type}[{id}]";
        }

        public event DialogEventHandler? ShouldHide;

        protected Task<TDialogResult> ShowInternal()
        {
            lock (this.syncRoot)
            {
                if (!this.isVisible)
                {
                    this.isVisible = true;
                    this.OnShow();
                }
                else
                {
                    // A second Show brings the visible dialog forward and returns the same pending
                    // close task; Activate can take syncRoot again because the lock is re-entrant.
                    this.Activate();
                }

                return this.onClosedSource.Task;
            }
        }

        protected void CloseInternal(TDialogResult result = default)
        {
            // The unlocked check is a fast path; the second check inside the lock lets only one
            // caller close, so SetResult in OnClose never runs twice.
            if (this.isClosed)
            {
                return;
            }

            lock (this.syncRoot)
            {
                if (this.isClosed)
                {
                    return;
                }

                // Set before OnClose and Remove so any re-entry into CloseInternal returns early.
                this.isClosed = true;
                this.OnClose(ref result);
                this.Remove();
            }
        }

        public void Hide()
        {
            lock (this.syncRoot)
            {
                if (this.isClosed || !this.isVisible)
                {
                    return;
                }

                this.isVisible = false;
                this.OnHide();
            }
        }

        public Task WhenHidden()
        {
            return this.onHiddenSource.Task;
        }

        protected virtual void OnClose(ref TDialogResult result)
        {
            this.ShouldClose?.Invoke(this);
            // Overrides can change result through the ref before calling this base, and the close
            // task completes only here.
            this.onClosedSource.SetResult(result);
            this.onHiddenSource.TrySetResult(null);
        }

        protected virtual void OnShow()
        {
            this.ShouldShow?.Invoke(this);
        }

        protected virtual void OnHide()
        {
            this.ShouldHide?.Invoke(this);
            this.onHiddenSource.TrySetResult(null);
            // A fresh source makes later WhenHidden callers wait for the next hide.
            this.onHiddenSource = new TaskCompletionSource<object?>();
        }

        /// <summary>
        /// Looked up by runtime class name, so each subclass has its own entry; null when none is
        /// configured.
        /// </summary>
        public DialogOverrideConfig? DialogOverrideConfig =>
            !this.config.Ui.CustomDialogs.TryGetValue(this.Name, out var result) ? null : result;
    }
}
