namespace Tallatix.Components.ElsterControl
{
    using System.Runtime.InteropServices;

    /// <summary>The default COM interface of Tallatix.Components.ElsterControl.ElsterTabContainer.</summary>
    [ComVisible(true)]
    [Guid("06335962-1B4D-4147-819B-72FBB0EDC34A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IElsterTabContainer
    {
        [DispId(1)]
        void ShowHistory();

        [DispId(2)]
        void ShowOutbox();

        [DispId(3)]
        void CloseControl();

        /// <summary>Asks the host whether the user may do what the rights request (XML) names.</summary>
        [DispId(4)]
        bool GetElsterRights(string rightsRequest);
    }

    /// <summary>The events the host of ElsterTabContainer sinks; the method names are the event names.</summary>
    [ComVisible(true)]
    [Guid("6540A75B-BE76-4A59-A2BF-951DAE667C63")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IElsterControlEvents
    {
        [DispId(1)]
        void CloseClick();

        [DispId(2)]
        void PrintEngine();

        [DispId(3)]
        void ElsterRights(string rightsRequest, out bool rights);

        [DispId(4)]
        void SetActiveControlId(int id);

        [DispId(5)]
        void ActiveCompanies(out string activeCompanies, int mode, string progPath);
    }

    [ComVisible(false)]
    public delegate void OnCloseClickHandler();

    [ComVisible(false)]
    public delegate void OnPrintHandler();

    [ComVisible(false)]
    public delegate void OnElsterRightsHandler(string rightsRequest, out bool rights);

    /// <summary>id is the help id of the shown list (131175 outbox, 131176 history).</summary>
    [ComVisible(false)]
    public delegate void OnSetActiveControlIdHandler(int id);

    /// <summary>activeCompanies: the host's company guids, comma-separated.</summary>
    [ComVisible(false)]
    public delegate void OnActiveCompanyHandler(out string activeCompanies, int mode, string progPath);
}
