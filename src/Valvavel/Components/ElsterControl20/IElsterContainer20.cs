namespace Valvavel.Components.ElsterControl20
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The COM interface of ElsterContainer and ElsterTabContainer. A dispatch interface, because
    /// the containers name it both as their interface and as their source interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("2297D85F-59E6-4F4B-842D-7B2302CD3983")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IElsterContainer20
    {
        [DispId(1)]
        void ShowHistory();

        [DispId(2)]
        void ShowOutbox();

        [DispId(3)]
        void SetDataPath(string dataPath);

        [DispId(4)]
        void SetAppId(string appId);

        [DispId(5)]
        void PrintPreview(string xmlData, int parentWnd);
    }
}
