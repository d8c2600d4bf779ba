using System;
using System.Windows;
using System.ComponentModel;
using Valdaro.Interfaces;
using Valdaro.DTO;
using Valdaro.ApplicationFramework;

namespace Valdaro.Output
{
	// <summary>
	// OutputBase is a base class for all output types
	// </summary>
	public abstract class OutputBase : DependencyObject, IDisposable
	{
    private ISystemMessages _msgs;
    private IOutputProxy _proxy;
    #region Constructors

    public OutputBase(ISystemMessages msgs)
    {
      _msgs = msgs;
      // OutputType is abstract and is called here from the base constructor, so the subclass
      // override runs before the subclass constructor body. It must not depend on subclass fields
      // set there.
      _proxy = ObjectFactory.OutputDevice(OutputType());
      // The first refresh passes setAll = true; later refreshes from the change event pass false.
      // It also calls the implUpdateInfo override before the subclass constructor body has run.
      UpdateInfo(true);
      // This subscription keeps the object reachable from msgs until Dispose removes it.
      msgs.OnOutputInfoChanged += new OutputInfoChangedEventHandler(Output_OnOutputInfoChanged);
    }
		#endregion

		#region IDisposable implementation

		//***********************************************************************
		//
		//  Method:     Dispose
		//
		//  Inputs:     void
		//
		//  Outputs:    void
		//
		//  Description:
		//                  The system calls this after other window/app areas
		//                  are shut down, because it may need to clear up after
		//                  those things are finished. 
		//
		//***********************************************************************
		public void Dispose()
		{
      // Setting _proxy to null makes a second Dispose call do nothing, and the handler is removed
      // only once.
      if (_proxy != null)
      {
        _msgs.OnOutputInfoChanged -= Output_OnOutputInfoChanged;
        _proxy.Dispose();
        _proxy = null;
      }
		}
		#endregion

    #region Message handlers

    private void Output_OnOutputInfoChanged(OutputDeviceType dev)
    {
      // The change event is shared by every device type, so it is filtered down to this object's
      // own type.
      if (OutputType() == dev)
      {
        UpdateInfo(false);
      }
    }
    private void UpdateInfo(bool setAll)
    {
      // This throws if the event fires after Dispose has set _proxy to null; Dispose unsubscribes
      // first to avoid that.
      OutputDTO oDTO = _proxy.GetInfo();
      implUpdateInfo(oDTO, setAll);
    }
    #endregion

    #region Member Overrides

    /// <summary>
    /// The base does nothing; subclasses override it to copy device state, and setAll tells them
    /// whether this is the initial full load.
    /// </summary>
    protected virtual void implUpdateInfo(OutputDTO oDTO, bool setAll) { }
    protected abstract OutputDeviceType OutputType();
    #endregion

    #region Properties

    protected IOutputProxy Proxy
    {
      get { return _proxy; }
    }
    #endregion
  }
}
