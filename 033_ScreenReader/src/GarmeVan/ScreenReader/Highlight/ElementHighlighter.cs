/*
 * Runs a Highlighter form on its own below-normal-priority thread through FormThread and offers
 * locked calls to point it at an element or another bounds provider. A single lock guards the
 * highlighter field, so handle reads, bounds changes and Dispose never interleave, and after
 * Dispose the bounds calls do nothing and WindowHandle returns 0. Log entries from the form are
 * re-raised from this object's LogGenerated event.
 */
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.ScreenReader.Utility;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Events;
using System;
using System.Threading;

namespace GarmeVan.ScreenReader.Highlight
{
    public sealed class ElementHighlighter :
        IDisposable,
        ILogGenerator
    {
        private readonly object syncObj;
        private FormThread<Highlighter> highlighter;

        public ElementHighlighter(HighlighterConfig config, string name)
        {
            syncObj = new object();
            highlighter = new FormThread<Highlighter>(() => new Highlighter(config, name), ThreadPriority.BelowNormal);
            highlighter.Start();
            highlighter.Form.LogGenerated += entry => this.LogGenerated?.Invoke(entry);
        }

        public event LogGeneratedEventHandler LogGenerated;

        public nint WindowHandle
        {
            get
            {
                lock (syncObj)
                {
                    nint result = 0;
                    if (this.highlighter == null)
                        return 0;

                    // The handle is read on the form's own thread via Invoke and copied out
                    // through the captured result.
                    this.highlighter.Form.Invoke(new Action(() =>
                    {
                        result = this.highlighter.Form.Handle;
                    }));

                    return result;
                }
            }
        }

        public void ClearBoundsProvider()
        {
            // The cast selects the IBoundsProvider overload, which forwards null to the form.
            SetBoundsProvider((IBoundsProvider)null, null);
        }

        public void SetBoundsProvider(UIAutomationElement element, HighlighterConfig config = null)
        {
            SetBoundsProvider(UIAutomationElementBoundsProvider.Get(element), config);
        }

        public void SetBoundsProvider(IBoundsProvider boundsProvider, HighlighterConfig config = null)
        {
            lock (syncObj)
            {
                if (this.highlighter?.Form != null)
                    this.highlighter.Form.SetBoundsProvider(boundsProvider, config);
            }
        }

        public void Dispose()
        {
            lock (syncObj)
            {
                if (this.highlighter != null)
                    this.highlighter.Dispose();

                // Nulling the field makes repeated Dispose calls harmless.
                this.highlighter = null;
            }
        }
    }
}
