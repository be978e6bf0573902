namespace Valvavel.Components.ElsterControl20
{
    /// <summary>The host application and data path a print or preview works for.</summary>
    public interface IElsterContext
    {
        string AppId { get; }

        string DataPath { get; }
    }
}
