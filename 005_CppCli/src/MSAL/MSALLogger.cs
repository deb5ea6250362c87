/*
 * Decides which identity-library log events are enabled by keeping levels at or below a stored
 * minimum, which defaults to Error.
 */
using Microsoft.IdentityModel.Abstractions;

namespace MSAL
{
    public partial class MSALLogger : IIdentityLogger
    {
        private EventLogLevel m_minLogLevel;

        public MSALLogger(EventLogLevel eventLogLevel)
        {
            m_minLogLevel = eventLogLevel;
        }

        public MSALLogger()
        {
            m_minLogLevel = EventLogLevel.Error;
        }

        public virtual bool IsEnabled(EventLogLevel eventLogLevel)
        {
            // Lower values are more severe: with a minimum of Warning, Error passes and Verbose
            // does not.
            return eventLogLevel <= m_minLogLevel;
        }
    }
}
