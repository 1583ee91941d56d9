namespace SP4xFTDIBoardInterface_NET
{
    ///////////  ENUMS   ////////////

    public enum SP40Board_TargetPinMode : uint
    {
        /// <summary>
        /// Values 0 to 8 are sent as uint mode numbers; reordering the members changes them.
        /// </summary>
        RunDUTNonIsolated = 0, // No calibration signals sent either.
        RunDUTIsolated = 1,



        RunICalibCircuitISEL0 = 2,  // No calibration signals sent either.
        RunICalibCircuitISEL1 = 3,  // No calibration signals sent either.
        RunICalibCircuitISEL2 = 4,  // No calibration signals sent either.
        RunICalibCircuitISEL3 = 5,  // No calibration signals sent either.

        ResetDUT = 6,
        ResetICalibCircuit = 7,
        DisconnectAll = 8,

    }

    // //////// SIB003 Target MODES ////////////////////

    public enum SP40_TargetMode : uint
    {
        /// <summary>
        /// The numbering differs from OperationMode, so map between the two enums explicitly.
        /// </summary>
        Normal = 0,
        Programming = 1,
        Debug = 2,
        Test = 3,
    }
}
