/*
 * Immutable spectrum point: XValue holds the wavenumber and YValue the intensity, both set once by
 * a constructor that takes intensity first.
 */
namespace Torratra.DataTypes
{
    public class DataSource
    {
        public DataSource(float intensity, float wavenumbers)
        {
            XValue = wavenumbers;
            YValue = intensity;
        }

        public float XValue
        {
            get;
            private set;
        }

        public float YValue
        {
            get;
            private set;
        }
    }
}
