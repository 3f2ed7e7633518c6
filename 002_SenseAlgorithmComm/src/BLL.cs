namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Whether the program runs as the host, which keeps its settings under
    /// AlgorithmConfig/&lt;materialID&gt;/.
    /// </summary>
    public static class BLL
    {
        public static bool IsHost { get; set; }
    }
}
