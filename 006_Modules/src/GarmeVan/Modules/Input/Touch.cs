using System;
using System.Drawing;
using System.Windows.Forms;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Input;
using Size = System.Drawing.Size;

namespace GarmeVan.Modules.Input
{
    public class Touch : ITouch, IDisposable
    {
        private readonly bool m_IsDebugMode;

        private readonly Form[] m_Covers = new Form[4];

        private GarmeVan.Configuration.Rectangle m_AllowedArea = new GarmeVan.Configuration.Rectangle(0, 0, 0, 0);

        private SharedDispatcher m_Dispatcher;

        private bool m_AreCoversCreated;

        public Touch(GarmeVanConfig config, GarmeVan.Modules.Contracts.Logger.ILogger logger)
        {
            this.m_IsDebugMode = config.Debug.ShowRestrictedInputAreas;
        }

        private bool AreCoversCreated()
        {
            return this.m_AreCoversCreated;
        }

        private void CreateDispatcher(bool shouldExist)
        {
            if (this.m_AreCoversCreated == shouldExist)
            {
                return;
            }
            this.m_AreCoversCreated = shouldExist;
            if (this.m_AreCoversCreated)
            {
                this.m_Dispatcher = KnownSharedDispatchers.Utility("TouchDispatcher");
                this.SyncTouchZones();
                return;
            }
            if (this.m_Dispatcher != null)
            {
                this.DestroyCovers();
                this.m_Dispatcher.Dispose();
            }
            this.m_Dispatcher = null;
        }

        public void Dispose()
        {
            if (this.m_Dispatcher != null)
            {
                this.DestroyCovers();
                this.m_Dispatcher.Dispose();
            }
            this.m_Dispatcher = null;
        }

        public GarmeVan.Configuration.Rectangle AllowedArea
        {
            get
            {
                return this.m_AllowedArea;
            }
            set
            {
                this.m_AllowedArea = value;
                this.CreateDispatcher(!this.m_AllowedArea.IsEmpty);
                if (this.AreCoversCreated())
                {
                    this.DestroyAndRecreateCovers();
                }
            }
        }

        private void SyncTouchZones()
        {
            this.m_Dispatcher.Invoke(delegate
            {
                int left = int.MaxValue;
                int right = int.MinValue;
                int top = int.MaxValue;
                int bottom = int.MinValue;
                Screen[] allScreens = Screen.AllScreens;
                for (int i = 0; i < allScreens.Length; i++)
                {
                    Screen screen = allScreens[i];
                    left = Math.Min(left, screen.Bounds.Left);
                    right = Math.Max(right, screen.Bounds.Right);
                    top = Math.Min(top, screen.Bounds.Top);
                    bottom = Math.Max(bottom, screen.Bounds.Bottom);
                }
                this.CreateCovers(new System.Drawing.Rectangle(left, top, right - left, bottom - top));
            });
        }

        private void CreateCovers(System.Drawing.Rectangle bounds)
        {
            this.CoverBandAbove(bounds);
            this.CoverBandBelow(bounds);
            this.CoverBandLeft(bounds);
            this.CoverBandRight(bounds);
        }

        private void CoverBandAbove(System.Drawing.Rectangle bounds)
        {
            this.CreateCover(new System.Drawing.Rectangle(bounds.Left, bounds.Top, bounds.Width, this.AllowedArea.Top - bounds.Top), 0);
        }

        private void CoverBandBelow(System.Drawing.Rectangle bounds)
        {
            this.CreateCover(new System.Drawing.Rectangle(bounds.Left, this.AllowedArea.Bottom, bounds.Width, bounds.Bottom - this.AllowedArea.Bottom), 1);
        }

        private void CoverBandLeft(System.Drawing.Rectangle bounds)
        {
            this.CreateCover(new System.Drawing.Rectangle(bounds.Left, this.AllowedArea.Top, this.AllowedArea.Left - bounds.Left, this.AllowedArea.Height), 2);
        }

        private void CoverBandRight(System.Drawing.Rectangle bounds)
        {
            this.CreateCover(new System.Drawing.Rectangle(this.AllowedArea.Right, this.AllowedArea.Top, bounds.Right - this.AllowedArea.Right, this.AllowedArea.Height), 3);
        }

        private void CreateCover(System.Drawing.Rectangle bounds, int index)
        {
            Form form = this.m_Covers[index];
            if (form == null)
            {
                this.m_Covers[index] = (form = new TouchProtector((GarmeVan.Configuration.Rectangle)bounds, this.m_IsDebugMode));
            }
            else
            {
                form.ClientSize = new Size(bounds.Width, bounds.Height);
                form.Location = new Point(bounds.Left, bounds.Top);
            }
            if (bounds.Width != 0 && bounds.Height != 0)
            {
                form.Show();
                return;
            }
            form.Hide();
        }

        private void DestroyCovers()
        {
            this.m_Dispatcher.Invoke(delegate
            {
                for (int i = 0; i < 4; i++)
                {
                    this.m_Covers[i].Close();
                    this.m_Covers[i] = null;
                }
            });
        }

        private void DestroyAndRecreateCovers()
        {
            this.DestroyCovers();
            this.SyncTouchZones();
        }
    }
}
