using System.ComponentModel;

namespace Torratra.DataTypes
{
    /// <summary>
    /// Tree interface spectrum files are constructed with
    /// </summary>
    /// <typeparam name="T"></typeparam>
    // ReSharper disable once UnusedMember.Global
    public interface IItem<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Geter for property Id
        /// </summary>
        /// <returns></returns>
        int Id();

        /// <summary>
        /// Setter for property Id
        /// </summary>
        /// <param name="id"></param>
        void Id(int id);

        /// <summary>
        /// Getter for property ParentId
        /// </summary>
        /// <returns></returns>
        int ParentId();

        /// <summary>
        /// Setter for property ParentId
        /// </summary>
        /// <param name="id"></param>
        void ParentId(int id);

        /// <summary>
        /// Counter for Children session variable
        /// </summary>
        /// <returns></returns>
        int ChildCount();

        /// <summary>
        /// Inserter for Children session variable
        /// </summary>
        /// <param name="child"></param>
        void AddChild(T child);

        /// <summary>
        /// Remover for Children session variable
        /// </summary>
        /// <param name="childId"></param>
        void RemoveChild(int childId);

        /// <summary>
        /// Selector for a child
        /// </summary>
        /// <param name="childId"></param>
        /// <returns></returns>
        T Child(int childId);
    }
}
