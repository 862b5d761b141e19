using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Collections.Generic;

namespace GarmeVan.Modules.Input.MouseHighlight
{
    public class MouseHighlighters : IMouseHighlighters, IDisposable
    {
        private readonly IWindows m_Windows;

        private readonly MouseMoveDetector m_Detector;

        private readonly object m_DataLock = new object();

        private readonly List<MouseHighlight> m_Highlights = new List<MouseHighlight>();

        public MouseHighlighters(IWindows windows)
        {
            this.m_Windows = windows;
            this.m_Detector = new MouseMoveDetector();
            this.m_Detector.Start();
            this.m_Detector.MouseMovementDetected += new MouseMovementDetectedEventHandler(this.OnMouseMovementDetected);
        }

        public IMouseHighlight Create(string color, float scale)
        {
            lock (this.m_DataLock)
            {
                MouseHighlight mouseHighlight = new MouseHighlight(this.m_Windows, this, color, scale);
                this.m_Highlights.Add(mouseHighlight);
                return mouseHighlight;
            }
        }

        private void OnMouseMovementDetected(bool wasRemoteMovement)
        {
            lock (this.m_DataLock)
            {
                MouseHighlight[] highlights = this.m_Highlights.ToArray();
                for (int i = 0; i < highlights.Length; i++)
                {
                    highlights[i].UpdatePosition();
                }
            }
        }

        public void Dispose()
        {
            this.m_Detector.Dispose();
            lock (this.m_DataLock)
            {
                MouseHighlight[] highlights = this.m_Highlights.ToArray();
                for (int i = 0; i < highlights.Length; i++)
                {
                    highlights[i].Dispose();
                }
                this.m_Highlights.Clear();
            }
        }

        public void Remove(MouseHighlight mouseHighlight)
        {
            lock (this.m_DataLock)
            {
                if (!this.m_Highlights.Remove(mouseHighlight))
                {
                    return;
                }
            }
            mouseHighlight.Dispose();
        }
    }
}
