/*
 * Read-only event data holding a requested address or file path, the path of its thumbnail image
 * and the page title, all filled once by the constructor; request start events pass empty strings
 * for the path and title.
 */
using System;

namespace WebThumbnailLib
{
    public class WebThumbnailEventArgs:EventArgs
    {
        #region Members
        string url;
        string imagePath;
        string documentTitle;

        #endregion

        #region Properties
        public string Url
        {
            get { return url; }
        }

        public string Title
        {
            get
            {
                return documentTitle;
            }
        }

       public string Thumbnail
        {
            get { return imagePath; }
        }
	
	    #endregion

        public WebThumbnailEventArgs(string webpage, string thumbnail, string title)
        {
            url = webpage;
            imagePath = thumbnail;            
            documentTitle = title;        
        }
       
    }
}
