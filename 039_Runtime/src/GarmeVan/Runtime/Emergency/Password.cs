using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SiteRemote;

namespace GarmeVan.Runtime.Emergency
{
	/// <summary>
	/// Asks for a password that the emergency view model allows (master password or a remote client user's password)
	/// before the emergency window exits or restarts; the dialog result is true once one is accepted.
	/// </summary>
	public sealed class Password : Window
	{
		private readonly ILogger _logger;
		private readonly ISiteRemote _siteRemote;
		private readonly EmergencyModeViewModel _viewModel;
		private readonly TextBox _userName = new TextBox();
		private readonly PasswordBox _password = new PasswordBox();

		public Password(ILogger logger, ILocalization localization, ISiteRemote siteRemote, EmergencyModeViewModel viewModel, string titleKey)
		{
			_logger = logger;
			_siteRemote = siteRemote;
			_viewModel = viewModel;
			Title = localization.GetString(titleKey, new GetStringOptions { LogWhenNotFound = false });
			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Topmost = true;
			var ok = new Button { Content = "OK", IsDefault = true };
			ok.Click += async (sender, e) =>
			{
				IsEnabled = false;
				bool accepted = await IsAccepted(_userName.Text, _password.Password);
				IsEnabled = true;
				if (accepted)
					DialogResult = true;
				else
					_password.Clear();
			};
			var panel = new StackPanel { Margin = new Thickness(12), MinWidth = 240 };
			if (viewModel.AllowRemoteClientPassword)
				panel.Children.Add(_userName);
			panel.Children.Add(_password);
			panel.Children.Add(ok);
			panel.Children.Add(new Button { Content = "Cancel", IsCancel = true });
			Content = panel;
		}

		/// <summary>Whether the password is one the view model allows.</summary>
		public async System.Threading.Tasks.Task<bool> IsAccepted(string userName, string password)
		{
			try
			{
				if (_viewModel.AllowMasterPassword && _siteRemote.IsMasterPassword(password))
					return true;
				if (!_viewModel.AllowRemoteClientPassword || string.IsNullOrEmpty(userName))
					return false;
				SiteRemoteUserRights[] rights;
				try
				{
					rights = await _siteRemote.GetUserRights(userName, password);
				}
				catch (Exception e)
				{
					_logger.Warn("Remote client password check failed, using the offline rights: " + e.Message);
					rights = await _siteRemote.GetOfflineUserRightsAsync(userName, password);
				}
				return rights != null && rights.Any(r => r != SiteRemoteUserRights.None);
			}
			catch (Exception e)
			{
				_logger.Error("Password check failed: " + e.Message);
				return false;
			}
		}
	}
}
