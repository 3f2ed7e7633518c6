namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// A unit of work handed to a worker thread.
    /// </summary>
    public interface ICmd
    {
        bool ProcDone { get; }
    }
}
