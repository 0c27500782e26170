/*
 * Holds the one process-wide MainAreaDispatch, which view models and the window controller reach
 * through Instance.MainArea. The runtime initializes the static field, and the private constructor
 * keeps other instances from being made.
 */
namespace Torratra.ViewModels.Manager
{
    public sealed class MainWpfManager
    {
        #region Fields
        private static readonly MainWpfManager instance = new MainWpfManager();

        #endregion
      
        #region Ctor
        private MainWpfManager()
        {
        }
        #endregion
      
        #region Properties
        public static MainWpfManager Instance => instance;

        /// <summary>
        /// Created together with the manager, so its synchronization context is captured on the
        /// thread that triggers MainWpfManager's type initialization.
        /// </summary>
        public MainAreaDispatch MainArea { get; private set; } = new MainAreaDispatch();
        #endregion
    }
}
