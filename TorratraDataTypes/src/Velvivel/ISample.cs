using System;
using System.Collections.Generic;

namespace VelvivelPredictionFramework.DataTypes
{
    /// <summary>
    /// A spectrum a prediction model is built from or applied to.
    /// </summary>
    public interface ISample
    {
        Guid SampleId { get; }

        string Name { get; }

        List<float> Intensities { get; }
    }
}
