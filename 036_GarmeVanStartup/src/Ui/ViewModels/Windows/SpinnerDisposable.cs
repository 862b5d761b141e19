using System;

namespace GarmeVan.Startup.Ui.ViewModels.Windows
{
    /// <summary>
    /// The <see cref="SpinnerDisposable" /> type.
    /// </summary>
    public sealed class SpinnerDisposable : IDisposable
    {
        #region Fields

        private readonly ApplicationViewModel applicationViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SpinnerDisposable" /> class.
        /// </summary>
        /// <param name="applicationViewModel">The application view model.</param>
        public SpinnerDisposable(ApplicationViewModel applicationViewModel)
        {
            this.applicationViewModel = applicationViewModel;
            this.applicationViewModel.ShowSpinnerCounter += 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged 
        /// resources.
        /// </summary>
        public void Dispose()
        {
            this.applicationViewModel.ShowSpinnerCounter -= 1;
        }

        #endregion
    }
}
