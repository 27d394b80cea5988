// Stand-in for the host application's framework: a message to the user, read by the host.
namespace Syrofen.Support.User
{
    public interface IUserNotification
    {
    }
}
