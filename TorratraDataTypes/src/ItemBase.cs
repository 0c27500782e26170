/*
 * Abstract base for tree items with child type T. It stores its own id and its parent's id behind
 * get/set method pairs and counts children held in a protected collection, while subclasses
 * implement adding, removing and looking up children. With Json.NET opt-in serialization only
 * members marked for it are written, and both id fields are also marked ignored.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;


namespace Torratra.DataTypes
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class ItemBase<T> : IItem<T>, INotifyPropertyChanged
    {
        [JsonIgnore] private int _id;

        [JsonIgnore] private int _parentId;

        [JsonIgnore] protected ObservableCollection<T> Children;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name is not filled in automatically, so callers must pass it. A null name tells
        /// listeners that any property may have changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual int Id()
        {
            return _id;
        }

        public virtual void Id(int id)
        {
            _id = id;
        }

        public virtual int ParentId()
        {
            return _parentId;
        }

        public virtual void ParentId(int parentId)
        {
            _parentId = parentId;
        }


        public abstract void AddChild(T child);

        public abstract void RemoveChild(int childId);

        public abstract T Child(int childId);

        /// <summary>
        /// Treats a collection that was never created as empty, so a subclass can leave Children
        /// null until it adds a child.
        /// </summary>
        public virtual int ChildCount()
        {
            if (Children == null)
                return 0;

            return Children.Count;
        }
    }
}
