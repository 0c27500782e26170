namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// Base of the identification models of a procedure.
    /// </summary>
    [System.Serializable]
    public class BaseModel
    {
        public string Name { get; set; }
    }
}
