namespace TunnelBrokerUpdate
{
    /// <summary>
    /// About the program
    /// </summary>
    public static class About
    {
        public static readonly double Version = 1.0;
    }
}
