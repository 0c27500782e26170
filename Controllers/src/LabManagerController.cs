/*
 * Holds a DbUser that only code in the same assembly can read or set.
 */
using Torratra.Compliance.ORM.VirtualObjects;

namespace Controllers
{
    public class LabManagerController
    {
        internal DbUser CurrentUser { get; set; }

        public LabManagerController()
        {
        }
    }
}
