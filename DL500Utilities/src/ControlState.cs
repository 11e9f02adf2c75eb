namespace DL500.Utilities {
    /// <summary>
    /// статусы контрола
    /// </summary>
    public enum ControlState {
        /// <summary>
        /// Values are grouped in blocks of 256, and the low byte is the step within a block. For
        /// example, CC_Confirmed is 258 (0x102), which is step 2 of the 0x100 block. Keep new
        /// states inside their block.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Destroyed and Created are outside every block and describe the control's own lifetime.
        /// </summary>
        Destroyed = 1,
        Created = 2,

        /// <summary>
        /// Each block below starts at a multiple of 256, and its first member is usually the
        /// starting state for that control.
        /// </summary>
        CC_Ready = 256,
        CC_CnfAlarms = 257,
        CC_Confirmed = 258,

        WC_Ready = 512,
        WC_Active = 513,
        WC_Finished = 514,

        UC_Ready = 768,
        UC_Unsetting = 769,
        UC_CnfAlarms = 770,
        UC_CnfFaults = 771,
        UC_Unset = 772,

        PC_Ready = 1024,
        PC_Faults = 1025,
        PC_ActiveStates = 1026,
        PC_Inhibited = 1027,
        PC_Setting = 1028,
        PC_Set = 1029,

        FC_Ready = 1280,
        FC_Faults = 1281,
        FC_ActiveStates = 1282,
        FC_Inhibited = 1283,
        FC_Setting = 1284,
        FC_Set = 1285,

        /// <summary>
        /// Steps of setting areas, shared by the full set, part set and part set 2 controls:
        /// faults to inhibit, active zones to inhibit and inhibited faults to confirm. Failed is
        /// the same step after a refused attempt, BreakSystemSVC the same step when service is
        /// required.
        /// </summary>
        Shunting = 1536,
        ShuntingFailed = 1537,
        BreakSystemSVC = 1538,
        ShuntingActive = 1539,
        ShuntingActiveFailed = 1540,
        BreakSystemSVCActive = 1541,
        NotHandledFaults = 1542,
        NotHandledFaultsFailed = 1543,
        BreakSystemSVCFaults = 1544,

        CTS_Active = 1792,
        CTS_Ready = 1793,
        CTS_Finished = 1794,

        ZIC_Active = 2048,
        DIC_Active = 2304,
        OC_Active = 2560,

        ERC_Ready = 2816,
        ERC_Finished = 2817,

        TDC_Active = 3072,
        PCSC_Active = 3328,
        Out_Active = 3584,

        /// <summary>
        /// PC2 repeats the PC steps one-for-one at 4096 (0x1000).
        /// </summary>
        PC2_Ready = 4096,
        PC2_Faults = 4097,
        PC2_ActiveStates = 4098,
        PC2_Inhibited = 4099,
        PC2_Setting = 4100,
        PC2_Set = 4101
    }
}
