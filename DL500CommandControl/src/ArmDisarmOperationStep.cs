namespace DL500.CommandControl
{
    /// <summary>
    /// Lists the sub-operations of a arm / disarm controller operations.
    /// </summary>
    public enum ArmDisarmOperationStep
    {
        /// <summary>
        /// User inhibits fault buzzer, fault relay, audiable output and/or visible output.
        /// </summary>
        InhibitFaults,
        /// <summary>
        /// System is inhibiting fault buzzer, fault relay, audiable output and/or visible output.
        /// </summary>
        InhibitActive,
        /// <summary>
        /// System has inhibited fault buzzer, fault relay, audiable output and/or visible output.
        /// </summary>
        ConfirmInhibited,
        /// <summary>
        /// User sets sets the area.
        /// </summary>
        Setting,
        /// <summary>
        /// User disarms the area.
        /// </summary>
        Disarming,
        /// <summary>
        /// User confirms alarm conditions.
        /// </summary>
        ConfirmAlarms,
        /// <summary>
        /// User confirms fault conditions.
        /// </summary>
        ConfirmFaults,
        /// <summary>
        /// The area is disarmed.
        /// </summary>
        Disarmed,
        /// <summary>
        /// The operation is complete.
        /// </summary>
        OperationComplete,
    }
}
