/*
 * Declares one method for raising a notification from an artist name and a title.
 */
namespace PrivaLor.Interfaces
{
    public interface INotification
    {
        void CreateNotification(string artist, string title);
    }
}
