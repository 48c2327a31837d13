using System;
using System.Windows;

namespace MovieMaker.DependencyInjection
{
    /// <summary>
    /// Reaches the services that the host application hands out by implementing IServiceProvider.
    /// </summary>
    public static class ApplicationServiceExtensions
    {
        /// <summary>
        /// Asks the application for the service of type T.
        /// </summary>
        public static T GetService<T>(this Application application)
        {
            return (T)((IServiceProvider)application).GetService(typeof(T));
        }
    }
}
