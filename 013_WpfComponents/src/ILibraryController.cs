using System;
using System.Collections.Generic;

using Torratra.DataTypes.Library;

namespace WpfComponents
{
    /// <summary>
    /// What the library and training set views ask of their controller: Controllers'
    /// LibraryController and TrainingSetsController implement it.
    /// </summary>
    public interface ILibraryController
    {
        /// <summary>
        /// Loads every stored library with its samples and signatures.
        /// </summary>
        List<LibraryAdapter> LoadAll();
    }
}
