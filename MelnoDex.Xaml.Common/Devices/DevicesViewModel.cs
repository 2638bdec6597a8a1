/*
 * Holds the state of a device-management panel: the device list, the remaining changes and their
 * localised texts, and the current visual state name as a string that the view applies. The delete
 * command calls the remove-device service and moves CurrentState to DeletingDeviceState. On
 * success it moves to NormalState and raises Closing; otherwise it moves to DeletingErrorState and
 * sets an error message. Each property raises PropertyChanged only when its value actually
 * changes.
 */
namespace MelnoDex.Xaml.Common.Devices
{
  using System;
  using System.Collections.Generic;
  using MelnoDex.Core.Model.MelnoDexApi;
  using MelnoDex.Core.Services;
  using MelnoDex.Xaml.Common.Resources;
  using Microsoft;
  using NExtensions.Input;
  using NExtensions.InversionOfControl;
  using NExtensions.ViewModel;
  using System.Runtime.CompilerServices;

  public class DevicesViewModel : NotifyingObject
  {
    #region DevicesViewStates enum

    /// <summary>
    /// ToString turns these member names into the strings that this class assigns to CurrentState.
    /// </summary>
    public enum DevicesViewStates
    {
      NormalState,
      DeletingDeviceState,
      DeletingErrorState
    }

    #endregion

    #region Constructor

    public DevicesViewModel(int remainingChanges,
                            DateTime? nextChangeDate,
                            List<Device> devices,
                            string desc = null,
                            string subDesc = null)
    {
      RemainingChanges = remainingChanges;
      // The custom format gives a two-digit day, a two-digit month and a four-digit year, and the
      // slashes are replaced by the current culture's date separator. A null date gives null text.
      NextChangeDate = nextChangeDate.HasValue
                         ? nextChangeDate.Value.ToString("dd/MM/yyyy")
                         : null;
      // The count fills the {0} placeholder of the localised text.
      RemainingText = string.Format(Resources.Instance.DevicesView_RemainingChanges,
                                    remainingChanges);
      Devices = devices;
      CloseCommand = new Command(DoClose);
      DeleteCommand = new Command<Device>(DoDelete);
      // A null or empty desc or subDesc falls back to its localised description.
      Description = string.IsNullOrEmpty(desc) ? Resources.Instance.DevicesView_RemovedDeviceDescription1 : desc;
      SubDescription = string.IsNullOrEmpty(subDesc) ? Resources.Instance.DevicesView_RemovedDeviceDescription2 : subDesc;

      // With zero or fewer remaining changes, CurrentState stays null, so the view applies no
      // visual state at start.
      if (RemainingChanges > 0)
      {
        CurrentState = DevicesViewStates.NormalState.ToString();
      }
    }

    #endregion

    #region Public Properties

    public Command CloseCommand
    {
      get; private set; 
    }

    /// <summary>
    /// The view passes this name to VisualStateManager.GoToState, so a name with no matching state
    /// leaves the view unchanged.
    /// </summary>
    string _currentState;
    public string CurrentState
    {
      get
      {
        return _currentState;
      }
      set
      {
        if (_currentState != value)
        {
          _currentState = value;
          this.RaisePropertyChanged(_ => _.CurrentState);
        }
      }
    }

    public Command<Device> DeleteCommand
    {
      get; private set; 
    }

    string _errorDetails;
    public string ErrorDetails
    {
      get
      {
        return _errorDetails;
      }
      set
      {
        if (_errorDetails != value)
        {
          _errorDetails = value;
          this.RaisePropertyChanged(_ => _.ErrorDetails);
        }
      }
    }

    string _description;
    public string Description
    {
      get
      {
        return _description;
      }
      set
      {
        if (_description != value)
        {
          _description = value;
          this.RaisePropertyChanged(_ => _.Description);
        }
      }
    }

    string _subDescription;
    public string SubDescription
    {
      get
      {
        return _subDescription;
      }
      set
      {
        if (_subDescription != value)
        {
          _subDescription = value;
          this.RaisePropertyChanged(_ => _.SubDescription);
        }
      }
    }

    /// <summary>
    /// Compared by reference, so adding or removing items in the same list raises no notification.
    /// </summary>
    List<Device> _devices;
    public List<Device> Devices
    {
      get
      {
        return _devices;
      }
      set
      {
        if (_devices != value)
        {
          _devices = value;
          this.RaisePropertyChanged(_ => _.Devices);
        }
      }
    }

    string _nextChangeDate;
    public string NextChangeDate
    {
      get
      {
        return _nextChangeDate;
      }
      set
      {
        if (_nextChangeDate != value)
        {
          _nextChangeDate = value;
          this.RaisePropertyChanged(_ => _.NextChangeDate);
        }
      }
    }

    int _remainingChanges;
    public int RemainingChanges
    {
      get
      {
        return _remainingChanges;
      }
      set
      {
        if (_remainingChanges != value)
        {
          _remainingChanges = value;
          this.RaisePropertyChanged(_ => _.RemainingChanges);
        }
      }
    }

    string _removedDevice;
    public string RemovedDevice
    {
      get
      {
        return _removedDevice;
      }
      set
      {
        if (_removedDevice != value)
        {
          _removedDevice = value;
          this.RaisePropertyChanged(_ => _.RemovedDevice);
        }
      }
    }

    string _remainingText;
    public string RemainingText
    {
      get
      {
        return _remainingText;
      }
      set
      {
        if (_remainingText != value)
        {
          _remainingText = value;
          this.RaisePropertyChanged(_ => _.RemainingText);
        }
      }
    }
    #endregion

    #region Public Events

    public event EventHandler Closing;

    #endregion

    #region Private Methods

    void DoClose()
    {
      if (Closing != null)
      {
        Closing(this, new EventArgs());
      }
    }

    /// <summary>
    /// This method is async void, so the caller cannot await it, and failures of the remove call
    /// are handled here.
    /// </summary>
    async void DoDelete(Device device)
    {
      // Set before the await so the view shows the deleting state while the request is pending.
      CurrentState = DevicesViewStates.DeletingDeviceState.ToString();

      // Services are resolved from the container on each delete rather than held by the view
      // model.
      var melnoDexService = IoC.Get<IMelnoDexService>();
      var userInfoManager = IoC.Get<IUserInfoManager>();

      try
      {
        // The arguments are evaluated inside the try, so a null device or a failed request goes to
        // the catch below.
        var response = await melnoDexService.RemoveDeviceAsync(userInfoManager.ClientId,
                                                              device.Id);

        if (response.IsSuccess)
        {
            CurrentState = DevicesViewStates.NormalState.ToString();
            // Success also raises Closing, so a subscriber can dismiss the panel.
            DoClose();
        }
        else
        {
            CurrentState = DevicesViewStates.DeletingErrorState.ToString();

          // Any status other than LicenceExist shows the generic failure text.
          switch (response.RemoveDeviceStatus)
          {
            case RemoveDeviceStatus.LicenceExist:
              ErrorDetails = Resources.Instance.DevicesView_Error_LicenceExist;
              break;
            default:
              ErrorDetails = Resources.Instance.DevicesView_Error_Unknown;
              break;
          }
        }
      }
      catch (Exception)
      {
        // An exception ends in the same error state and generic message as an unknown status.
        CurrentState = DevicesViewStates.DeletingErrorState.ToString();
        ErrorDetails = Resources.Instance.DevicesView_Error_Unknown;
      }
    }

    #endregion
  }
}
