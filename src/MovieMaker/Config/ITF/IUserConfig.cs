namespace MovieMaker.Config.ITF
{
    /// <summary>
    /// The host application's user settings; the host hands its implementation in as a service of
    /// its Application.
    /// </summary>
    public interface IUserConfig
    {
        /// <summary>
        /// Reads the value stored under key.
        /// </summary>
        T Get<T>(string key);

        /// <summary>
        /// Stores value under key.
        /// </summary>
        void Set<T>(string key, T value);
    }
}
