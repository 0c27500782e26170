#region Using Directives

using Torratra.DataTypes;

#endregion Using Directives

namespace Torratra.Instruments.Controller
{
	/// <summary>
	///   Аргументы события ZPortControllerUSB.DeviceStatus
	/// </summary>
	public class DeviceStatusEventArgs
	{
		/// <summary>
		/// A busy-state report carries an error object built with false rather than null, so
		/// readers can use Error without a null check.
		/// </summary>
		public DeviceStatusEventArgs(bool isBusy)
		{
			IsBusy = isBusy;
			Error = new ERR(false);
		}

		/// <summary>
		/// An error report always clears the busy flag.
		/// </summary>
		public DeviceStatusEventArgs(ERR error)
		{
			IsBusy = false;
			Error = error;
		}

		/// <summary>
		///   Флаг занятости
		/// </summary>
		public bool IsBusy { get; set; }

		/// <summary>
		///   Объект ошибки
		/// </summary>
		public ERR Error { get; private set; }
	}
}
