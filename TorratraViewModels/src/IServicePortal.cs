/*
 * Declares a contract of settable properties: an observable string collection, one string and two
 * integers.
 */
namespace Torratra.ViewModels
{
	using System.Collections.ObjectModel;

	public interface IServicePortal
	{
		/// <summary>
		/// Replacing the whole collection through the setter raises no collection-change
		/// notification.
		/// </summary>
		ObservableCollection<string> LastCommands { get; set; }
		string DeviceResponseString { get; set; }
		int LastCommandIndex { get; set; }
		int SaveIndex { get; set; }
	}
}
