using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MVVM;
using ObsaVio.DevicePlugin;
using System.Windows.Threading;

namespace ObsaVio.DriveUtilities.ViewModels
{
	/// <summary>
	/// Contains a collection of IDeviceViewModels that the main window's item control will display.
	/// </summary>
	internal class DevicesViewModel : ObservableObject
	{
		/// <summary>
		/// A reference to this application's data model.
		/// </summary>
		private readonly DriveUtilitiesModel Model;

		public DevicesViewModel(DriveUtilitiesModel model)
		{
			Model = model;
			Devices = new ObservableCollection<IDeviceViewModel>();
		}

		/// <summary>
		/// A collection of Drive Utilities' devices.
		/// </summary>
		public ObservableCollection<IDeviceViewModel> Devices { get; private set; }

		/// <summary>
		/// Add a device model into this view model and set other important properties.
		/// </summary>
		/// <param name="model">
		/// Device model to add into this view model
		/// </param>
		/// <param name="refresh">
		/// Refresh the view model for the new device model added
		/// </param>
		/// <returns>
		/// true if the device was added; otherwise, false;
		/// </returns>
		public bool AddDevice(IDeviceModel model, bool refresh)
		{
			bool isSupportedDevice = false;
			IDeviceViewModel viewmodel = null;
			// Drives whose product ID contains either of these strings are never listed, and the
			// method returns false for them.
			if (model.ProductID.Contains("264F") || 
				model.ProductID.Contains("2680"))
			{
				return isSupportedDevice;
			}

			if (PluginManager.TryCreateDasDeviceViewModel(model, model.VendorID, model.ProductID, out viewmodel))
			{
				isSupportedDevice = true;
				viewmodel.AppDataModel = Model;

				// Devices is bound to the UI, so it is changed on the UI thread. Invoke blocks
				// until done, so the return value follows the change.
				Application.Current.Dispatcher.Invoke(() =>
				{
					try
					{
						// Equals, not reference, matches the new instance to a listed drive, so
						// the listed one is reused. When none matches, First throws
						// InvalidOperationException and the catch below adds the new instance
						// instead.
						viewmodel = Devices.First(x => x.Equals(viewmodel));
						viewmodel.DeviceModel = model;

						if (refresh)
						{
							RefreshDeviceViewModel(viewmodel);
						}

						if (viewmodel is IDASViewModel)
						{
							IDASViewModel dasvm = viewmodel as IDASViewModel;
							// Complete only once re-enumeration has finished, so the operation
							// runs on the returned drive.
							if (dasvm.WaitingForReEnumeration == false && dasvm.PendingOperation == true)
							{
								dasvm.CompletePendingOperation(Model);
							}
						}
					}
					catch (InvalidOperationException)
					{
						viewmodel.DeviceModel = model;
						Devices.Add(viewmodel);

						// It's possible we ran this listener when the application
						// first launched, at which time the SelectedDevice property 
						// will still be null.
						if (SelectedDevice == null)
						{
							SelectedDevice = viewmodel;
						}
					}
				});
			}
			return isSupportedDevice;
		}

		/// <summary>
		/// Removes a device model out of this view model.
		/// </summary>
		/// <param name="model">
		/// Device model to remove from this view model.
		/// </param>
		public void RemoveDevice(IDeviceModel model)
		{
			IDeviceViewModel viewmodel = null;
			if (PluginManager.TryCreateDasDeviceViewModel(model, model.VendorID, model.ProductID, out viewmodel))
			{
				viewmodel.DeviceModel = model;

				Application.Current.Dispatcher.Invoke(() =>
				{
					try
					{
						bool removeFlag = true;
						viewmodel = Devices.First(x => x.Equals(viewmodel));
						if (viewmodel is IDASViewModel)
						{
							// A drive waiting for re-enumeration stays listed while unplugged, so
							// AddDevice finds it again when it returns and can complete its
							// pending operation.
							removeFlag = !(viewmodel as IDASViewModel).WaitingForReEnumeration;
						}
						if (removeFlag)
						{
							Devices.Remove(viewmodel);
						}
					}
					catch (InvalidOperationException)
					{
						// We tried to remove a device that doesn't
						// exist in the collection, ignore exception
						// and don't remove the device.
						//
						// Empty catch block OK here.
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e.Message);
					}
				});
			}
		}

		/// <summary>
		/// Refreshes the visibility and badge display of the Device View Model
		/// </summary>
		/// <param name="deviceviewmodel">
		/// Represents the Device View Model to be refreshed.
		/// </param>
		protected void RefreshDeviceViewModel(IDeviceViewModel deviceviewmodel)
		{
			try
			{
                deviceviewmodel.UtilityCapabilities.ToList().ForEach(cap => cap.RefreshIsEnabled());
				deviceviewmodel.RefreshBadges();

                IDASViewModel dasViewModel = deviceviewmodel as IDASViewModel;

                // When the drive exposes a dummy disk LUN, is locked or has a security
                // mismatch, always fall back to the first enabled capability.
                if (!dasViewModel.ApolloDeviceModel.HasAnyDummyDiskLUN && !((IDeviceModel)dasViewModel.ApolloDeviceModel).IsLocked && !dasViewModel.ApolloDeviceModel.IsSecurityMismatched )
                {
                    // Reselect only when the current capability has become hidden. A null
                    // selection is left as it is.
                    if (deviceviewmodel.SelectedCapability != null && !deviceviewmodel.SelectedCapability.IsVisible)
                    {
                        deviceviewmodel.SelectedCapability = deviceviewmodel.UtilityCapabilities.FirstOrDefault(x => x.IsEnabled);
                        deviceviewmodel.SelectedUtilityCapability = deviceviewmodel.UtilityCapabilities.FirstOrDefault(x => x.IsEnabled);
                    }
                }
                else
                    {
                    deviceviewmodel.SelectedCapability = deviceviewmodel.UtilityCapabilities.FirstOrDefault(x => x.IsEnabled);
                    deviceviewmodel.SelectedUtilityCapability = deviceviewmodel.UtilityCapabilities.FirstOrDefault(x => x.IsEnabled);
                }
            }
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Refreshes ALL device views.
		/// </summary>
		public void RefreshDeviceViews()
		{
			// Iterate a snapshot so that changes to Devices during a refresh don't break the loop.
			foreach (IDeviceViewModel viewmodel in Devices.ToArray())
			{
				RefreshDeviceViewModel(viewmodel);
			}
		}

		/// <summary>
		/// Selects a DriveUtilities device to highlight in the UI.
		/// </summary>
		public IDeviceViewModel SelectedDevice
		{
			get
			{
				return Model.SelectedDevice;
			}
			set
			{
				if (value != null)
				{
					// The model keeps the old selection unless the select command runs without
					// throwing. A thrown exception is swallowed.
					if (value.SelectCommand.CanExecute(null))
					{
						try
						{
							value.SelectCommand.Execute(null);
							Model.SelectedDevice = value;
						}
						catch { }
					}
				}
				else
				{
					// Clearing the selection runs no command.
					Model.SelectedDevice = value;
				}

				// Raised on every set, even when the selection did not change.
				NotifyPropertyChanged(Dispatcher.CurrentDispatcher, () => SelectedDevice);
			}
		}
	}
}
