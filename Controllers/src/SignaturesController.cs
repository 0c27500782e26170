using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;
using Torratra.Compliance.Sql;
using Torratra.DataTypes;
using Torratra.DataTypes.VirtualObjects;

namespace Controllers
{
    /// <summary>
    /// Checks a user's name, password and rights before a signature is applied or withdrawn.
    /// Any group may sign at level one; only groups below GroupName.Approver may sign at level two
    /// or withdraw signatures. A user signs an item at most once at each level.
    /// </summary>
    public class SignaturesController
    {
        private readonly DatabaseManager _dbManager;

        /// <summary>
        /// Checks signers against the users and items of the database.
        /// </summary>
        public SignaturesController(DatabaseManager dbManager)
        {
            _dbManager = dbManager;
        }

        /// <summary>
        /// Whether the user may sign the sample at the level.
        /// </summary>
        public RetVal ValidateUserForSigningSample(string userName, Guid sampleGuid, string passwordHash, int level)
        {
            var sample = _dbManager.SampleQuery.Get(sampleGuid);
            return Validate(userName, passwordHash, level, sample?.LevelOneSignatures, sample?.LevelTwoSignatures);
        }

        /// <summary>
        /// Whether the user may sign the library at the level.
        /// </summary>
        public RetVal ValidateUserForSigningLibrary(string userName, Guid libraryGuid, string passwordHash, int level)
        {
            var library = _dbManager.LibraryQuery.Get(libraryGuid);
            return Validate(userName, passwordHash, level, library?.LevelOneSignatures, library?.LevelTwoSignatures);
        }

        /// <summary>
        /// Whether the user may sign the training set at the level.
        /// </summary>
        public RetVal ValidateUserForSigningTraining(string userName, Guid trainingGuid, string passwordHash, int level)
        {
            var training = _dbManager.TrainingQuery.Get(trainingGuid);
            return Validate(userName, passwordHash, level, training?.LevelOneSignatures, training?.LevelTwoSignatures);
        }

        /// <summary>
        /// Whether the user may sign the version of the operating procedure at the level.
        /// </summary>
        public RetVal ValidateUserForSigningOp(string userName, Guid opGuid, int opVersion, string passwordHash, int level)
        {
            var op = _dbManager.OperatingProcedureQuery.GetFromGuidAndVersion(opGuid, opVersion);
            return Validate(userName, passwordHash, level, op?.LevelOneSignatures, op?.LevelTwoSignatures);
        }

        /// <summary>
        /// The user when the password is theirs and they may withdraw signatures, else null.
        /// </summary>
        public DbUser ValidateUserToWithdrawSignatures(Guid userGuid, string passwordHash)
        {
            var user = ValidUser(userGuid, passwordHash);
            return user != null && user.GroupId < (int)GroupName.Approver ? user : null;
        }

        private RetVal Validate(string userName, string passwordHash, int level, IEnumerable<DbBaseSignature> levelOne, IEnumerable<DbBaseSignature> levelTwo)
        {
            var retVal = new RetVal(false);
            var user = ValidUser(Sha1Key.GuidFromString(userName), passwordHash);
            var signatures = level == ESignatureLevel.Level1 ? levelOne : levelTwo;
            if (user == null)
            {
                retVal.Message = ComplianceWpfStrings.InvalidCredentials;
            }
            else if (signatures == null)
            {
                retVal.Message = ControllerStrings.ItemNotFound;
            }
            else if (level != ESignatureLevel.Level1 && (level != ESignatureLevel.Level2 || user.GroupId >= (int)GroupName.Approver))
            {
                retVal.Message = string.Format(ControllerStrings.SigningRightMissing, level);
            }
            else if (signatures.Any(signature => signature.User == user.UserId))
            {
                retVal.Message = string.Format(ControllerStrings.AlreadySigned, level);
            }
            else
            {
                retVal.Successful = true;
            }
            return retVal;
        }

        private DbUser ValidUser(Guid userGuid, string passwordHash)
        {
            var user = _dbManager.UsersQuery.Get(userGuid);
            return user != null && user.Enabled && user.PasswordHash == passwordHash ? user : null;
        }
    }
}
