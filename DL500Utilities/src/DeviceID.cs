namespace DL500.Utilities
{
    /// <summary>
    /// Numeric class codes; the values are not consecutive, so the numbers must be kept as they
    /// are.
    /// </summary>
    public enum ClassID : int
    {
        Zone =          1,
        Area =          2,
        RAS =           3,
        DGP =           4,
        Panel =         5,
        System =       10,
        CommPath =     17
    }

    /// <summary>
    /// Values are implicit and sequential from 0, so inserting or reordering members changes every
    /// value after that point.
    /// </summary>
    public enum ATSDevices : int
    {
        ZonesDev, //0
        AreasDev,//1
        UserGrpDev,//2
        DgpDev,//3
        AdvDGP,//4
        DGPZoneSensor,//5
        WirelessDGP,//6
        PiDDGP,//7
        PanelDev,//8
        RasDev,//9
        CSDev,//10
        PCConnDev,//11
        PathOptDev,//12
        SiaEventsDev,//13
        OutputDev,//14
        FilterDev,//15
        UserDev,//16
        SystemDev,//17
        LogDev,//18
        TriggerDev,//19
        CalendarDev,//20
        ActionDev,//21
        ActionListDev,//22
        ExceptionDev,//23
        ScheduleDev,//24
        FobDev,//25
        // used by the GUI; no device of the panel has them
        VIRTUAL_EQUIPMENT,//26
        QuickUsers,//27
        ATS_BOOST,//28
        // devices of the command and control menus that have no status of their own
        TransmitOutput,//29
        AccessDevice//30
    }
}
