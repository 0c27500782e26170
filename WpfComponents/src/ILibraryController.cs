using System;
using System.Collections.Generic;
using System.Security;

using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.VirtualObjects;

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

        /// <summary>
        /// Whether a library with this id is stored.
        /// </summary>
        bool LibraryExists(Guid libraryGuid);

        /// <summary>
        /// Stores a new library, or a new version of one, with its audit event.
        /// </summary>
        bool Create(Library library, EventAction action, int oldVersion = 0);

        /// <summary>
        /// Stores the changed library as its next version, with its audit event.
        /// </summary>
        bool Update(Library library, EventAction action);

        /// <summary>
        /// Deletes the library.
        /// </summary>
        bool Delete(Library library);

        /// <summary>
        /// Adds a stored sample to the library, baselined; null when the library holds it already.
        /// </summary>
        LibrarySample AddSample(Library library, Sample sample);

        /// <summary>
        /// Removes one sample from the library.
        /// </summary>
        bool RemoveSample(Library library, Guid sample);

        /// <summary>
        /// Exports the libraries to files the user chooses.
        /// </summary>
        bool Export(List<LibraryAdapter> libraries, bool compliance);

        /// <summary>
        /// Reads libraries from files the user chooses.
        /// </summary>
        Tuple<List<Library>, ERR> Import(bool compliance);

        /// <summary>
        /// Stores the imported libraries that are not stored yet.
        /// </summary>
        Tuple<List<Library>, ERR> InsertLibraries(Tuple<List<Library>, ERR> results);

        /// <summary>
        /// Signs the stored library at the level once the user and password check out; otherwise
        /// the reason shows in a message.
        /// </summary>
        void ApplySignature(string userName, string reason, string comment, Guid libGuid, SecureString password, int level, MessageWindows messageWindows);

        /// <summary>
        /// Withdraws every signature of the stored library once the user and password check out.
        /// </summary>
        void WithdrawSignatures(string userName, string reason, string comment, Guid libGuid, SecureString password, MessageWindows messageWindows);

        /// <summary>
        /// The level one and level two signatures of the stored library.
        /// </summary>
        List<DbBaseSignature> GetAllSignatures(Guid libGuid);
    }
}
