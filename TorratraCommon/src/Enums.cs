namespace Torratra.Common
{
    public enum GenericState
    {
        Valid,      // all is good
        Invalid,    // item is not valid for analysis
        Warning,    // item is valid, but maybe not the best choice
        Error,      // item is not valid and cannot be corrected
        Empty,      // nothing to check yet
        Ok          // checked and passed
    }

    public enum Assemblies
    {
        Common,
        Compliance,
        ComplianceWpf,
        Controllers,
        DataTypes,
        Helpers,
        Instruments,
        OperatingProcedures,
        Processing,
        Records,
        ViewModels,
        WpfComponents
    }
}
