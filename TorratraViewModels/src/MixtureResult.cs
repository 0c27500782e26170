/*
 * Holds a name, a float result and an integer library size, all set by the constructor and
 * changeable afterwards.
 */
namespace Torratra.ViewModels
{
    public class MixtureResult
    {
        public MixtureResult(string name, float result, int libSize)
        {
            Name = name;
            Result = result;
            LibSize = libSize;
        }

        public string Name { get; set; }
        public float Result { get; set; }
        public int LibSize { get; set; }
    }
}
