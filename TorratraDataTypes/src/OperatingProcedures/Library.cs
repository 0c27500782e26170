/*
 * Names a library and gives it a Guid of its own when it is built. Copy overwrites both the name
 * and the Guid from another library, and ToString returns the name.
 */
using Torratra.Common;
using System;

namespace Torratra.DataTypes.OperatingProcedures
{
    [System.Serializable]
    public class Library
    {
        public Library(string name)
        {
            Name = name;
            Guid = Guid.NewGuid();
        }

        public string Name { get; set; }

        public Guid Guid { get; set; }

        public void Copy(Library oldLibrary)
        {
            Name = oldLibrary.Name.CloneObject();
            Guid = oldLibrary.Guid.CloneObject();

        }

        public override string ToString()
        {
            // Returns the bare Name, so lists and combo boxes that bind this object show the
            // library's name. A null Name yields null.
            return Name;
        }
    }
}
