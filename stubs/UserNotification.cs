// Stand-in for the host modeling framework: the notifications an engine hands back to the user.
namespace Syrofen.Support.User
{
    public interface IUserNotification
    {
        string Source { get; }
        string Message { get; }
        int ElementID { get; }
    }

    public class UserNotification : IUserNotification
    {
        public UserNotification(string source, string message, int elementID)
        {
            Source = source;
            Message = message;
            ElementID = elementID;
        }

        public string Source { get; }
        public string Message { get; }
        public int ElementID { get; }
    }
}
