// Stand-in for the host application's framework: the exceptions an engine throws to hand its messages to the host.
using System;
using Syrofen.Support.User;

namespace Syrofen.Calculations.Support
{
    public class EngineFatalErrorException : Exception
    {
        public EngineFatalErrorException(IUserNotification[] userNotifications)
            : base("The engine stopped on errors.")
        {
            UserNotifications = userNotifications;
        }

        public IUserNotification[] UserNotifications { get; private set; }
    }

    public class EngineWarningsException : Exception
    {
        public EngineWarningsException(IUserNotification[] userNotifications)
            : base("The engine finished with warnings.")
        {
            UserNotifications = userNotifications;
        }

        public IUserNotification[] UserNotifications { get; private set; }
    }
}
