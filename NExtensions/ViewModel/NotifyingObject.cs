namespace NExtensions.ViewModel
{
  using System;
  using System.ComponentModel;
  using System.Linq.Expressions;
  using System.Windows;
  using System.Windows.Threading;
  using System.Runtime.Serialization;

  /// <summary>
  /// Base class for real-time updatable entities.
  /// Proper implementation of INotifyPropertyChanged.
  /// </summary>
  [DataContract(Namespace = "")]
  public class NotifyingObject : INotifyPropertyChanged
  {
    #region Members

    /// <summary>
    /// Owning thread.
    /// </summary>
    private Dispatcher dispatcher = null; 

    #endregion

    #region Interface

    #region Construction

    /// <summary>
    /// Destructor.
    /// </summary>
    ~NotifyingObject()
    {

    }

    /// <summary>
    /// Default ctor, uses current thread dispatcher.
    /// </summary>
    public NotifyingObject() : this(Deployment.Current.Dispatcher)
    {
    }

    /// <summary>
    /// Specifies dispatcher for all callbacks invocation.
    /// </summary>
    /// <param name="dispatcher">Dispatcher to use.</param>
    public NotifyingObject(Dispatcher dispatcher)
    {
      if (dispatcher == null)
      {
        throw new ArgumentNullException("dispatcher");
      }

      this.dispatcher = dispatcher;
    }

    #endregion

    #region INotifyPropertyChanged

    /// <summary>
    /// Property change event.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    /// <summary>
    /// Raises PropertyChanged event.
    /// </summary>
    /// <remarks>Use it carefully when properties are references to other objects. When reference is not changed
    /// but internal state is changed, then don't raise event. Use bindings directly to public properties of property object.
    /// </remarks>
    /// <param name="propertyName">Property name.</param>
    public void RaisePropertyChanged(string propertyName)
    {
      // Routed through the virtual method so subclasses can intercept every change.
      this.OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Raises PropertyChanged for the property named by a parameterless lambda, e.g. () => this.Title.
    /// </summary>
    public void RaisePropertyChanged<TProperty>(Expression<Func<TProperty>> expression)
    {
      this.RaisePropertyChanged(((MemberExpression)expression.Body).Member.Name);
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Called when PropertyChanged to be raised.
    /// Should never be called directly.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    /// <remarks>There are using RaisePropertyChanged story instead of On{...} story to change name convention.</remarks>
    protected virtual void OnPropertyChanged(string propertyName)
    {
      this.RaisePropertyChangedEvent(propertyName);
    }

    /// <summary>
    /// Raise PropertyChange event.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    private void RaisePropertyChangedEvent(string propertyName)
    {
      // Copied once so an unsubscribe after the null check cannot leave a null delegate to call.
      PropertyChangedEventHandler handlers = this.PropertyChanged;
      if (handlers != null)
      {
        // Data-contract deserialization runs no constructor, so the dispatcher stays null until
        // OnDeserialized; a setter raising the event before then picks up the current one here.
        if (this.dispatcher == null)
        {
          this.dispatcher = Deployment.Current.Dispatcher;
        }

        // Handlers are captured now; when the call is queued, listeners added later are not
        // invoked, and those invoked may read newer values.
        this.Dispatch(() => handlers(this, new PropertyChangedEventArgs(propertyName)));
      }
    }

    /// <summary>
    /// Marshals call to owner thread.
    /// </summary>
    /// <param name="a">Action to dispatch.</param>
    public virtual void Dispatch(Action a)
    {
      // With no dispatcher, or on the owning thread already, the action runs inline and
      // synchronously.
      if (this.dispatcher == null || this.dispatcher.CheckAccess())
      {
        a();
      }
      else
      {
        // Queued without waiting; callers continue before the action runs.
        this.dispatcher.BeginInvoke(a);
      }
    }

    #region Deserialization

    /// <summary>
    /// Deserialization complete callback.
    /// </summary>
    /// <param name="c">Context.</param>
    [OnDeserialized]
    public void OnDeserialized(StreamingContext c)
    {
      // Dispatcher avaliable since deserialization process run in corresponding thread.
      this.dispatcher = Deployment.Current.Dispatcher;
      // Runs after the dispatcher is restored, so overrides can raise events.
      this.OnDeserializedImpl();
    }

    /// <summary>
    /// Deserializetion complete hook.
    /// </summary>
    protected virtual void OnDeserializedImpl()
    {
    }

    #endregion

    #endregion
  }
}
