/*
 * Declares actions on lorreLix, each marked with its source: account choice from the account list,
 * note page loading and exit, browser show, file deposit and inquiry, and reminder import from a
 * file.
 */
using System;
using System.Linq;

namespace ElvaLio
{
    public interface lorreLixInterface
    {
        //Actions to arrive at certain steps of the software or module
        //String account, the text of the data path for where the user has seleted the place as its Account Context
        void userPickAccount(string account); //from AccountList
        bool loadNotePage(string url);//from Notes
        void noteExit();
        void browserShow(bool refresh);//have browser show it self only when you call this action
        bool browserDepositFiles(string [] urls);
        void browserInquiry(string url);
        void ImportReminderFromFile(string path);//import

    }//end of interface
}
