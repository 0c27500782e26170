/*
 * Spectrum store contract: save text by path and name; load by those or by Guid.
 */
using System;

namespace Torratra.DataTypes.Records
{
    public interface ISpectrumRecord
    {
        bool Save(string path, string name, string data);
        string Load(string path, string name);
        string Load(Guid eventId);
    }
}
