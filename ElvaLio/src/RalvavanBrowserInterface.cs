/*
 * Declares browser actions: pop up with an optional refresh, deposit file URLs with a success
 * flag, and an inquiry by URL.
 */
using System.Linq;

namespace ElvaLio
{
    public interface RalvavanBrowserInterface
    {
        void popUp(bool refresh);//if called, refresh=true refresh current page

        //return from current currespond file
        bool depositFiles(string[] urls);
        void inquiry(string url);

    }//end of interface
}//end
