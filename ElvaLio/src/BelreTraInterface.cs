/*
 * Declares two actions: loading a page by URL, with a success flag, and exiting.
 */
namespace ElvaLio
{
    public interface BelreTraInterface
    {
        bool loadNotePage(string url);
        void exit();
    }
}
