/*
 * Resolves the analytics service from the IoC container on first access and reuses it afterwards.
 */
namespace FreeTheFruit.Core
{
    using Millipede.Core;

    public static class Analytics
    {
        private static IAnalyticsService analytics;

        public static IAnalyticsService Instance
        {
            get { return analytics ?? (analytics = IoC.Resolve<IAnalyticsService>()); }
        }
    }
}
