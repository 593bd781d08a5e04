using System.Linq;
using System.Reflection;

namespace ZalnoVex.AnalysisApplication.ApplicationInformation
{
    /// <summary>
    /// Reads the <see cref="ApplicationInfo"/> from the application assembly's attributes.
    /// </summary>
    public static class ApplicationInfoUtils
    {
        #region Fields
        private const string DEFAULT_LOOPING_SPEED_KEY = "DefaultLoopingSpeed";
        private static ApplicationInfo m_ApplicationInfo;
        #endregion Fields

        #region Methods
        /// <summary>
        /// The application's information: company and informational version, and the default
        /// looping speed from the assembly metadata of that name (set in the project file).
        /// </summary>
        public static ApplicationInfo GetApplicationInfo()
        {
            if (m_ApplicationInfo == null)
            {
                Assembly assembly = typeof(ApplicationInfoUtils).Assembly;
                string loopingSpeed = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                                              .First(a => a.Key == DEFAULT_LOOPING_SPEED_KEY).Value;
                m_ApplicationInfo = new ApplicationInfo(
                    assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company,
                    assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion,
                    int.Parse(loopingSpeed));
            }

            return m_ApplicationInfo;
        }
        #endregion Methods
    }
}
