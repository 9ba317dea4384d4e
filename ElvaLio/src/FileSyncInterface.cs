/*
 * Declares the file sync actions that FileSyncRemotable serves remotely: showing the UI with a
 * flag, and quitting.
 */
namespace ElvaLio
{
    public interface FileSyncInterface
    {
        //Actions to arrive at certain steps of the software or module
        //Actions to UI current Page
        void showUI(bool yes);
        void quit();
    }//end of interface
}//end of name space
