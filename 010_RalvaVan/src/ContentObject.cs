using System;
using System.Windows.Forms;

namespace RalvaVan
{
	/// <summary>
	/// Summary description for ContentObject.
	/// It defines the attributes and methods for RalvaVan
	/// ContentObjecs
	/// </summary>
	[Serializable()]
	public abstract class ContentObject : DatabaseClient
	{
		protected string globalID_;
		protected string localID_;
		protected string description_;		
		protected string author_;
		protected string location_;
		protected DateTime creationDate_;
		protected DateTime lastModifiedDate_;
		protected DateTime lastAccessedDate_;
		protected string comment_;
		protected string thumbnailLocation_;
		
		/// <summary>
		/// GlobalID, LocalID and Location have no setters, so subclasses must set the protected
		/// fields directly.
		/// </summary>
		virtual public string GlobalID
		{
			get
			{
				return globalID_;
			}
		}
		virtual public string LocalID
		{
			get
			{
				return localID_;
			}
		}
		virtual public string Description
		{
			get
			{
				return description_;
			}
			set
			{
				description_ = value;
			}
		}
		virtual public string Author
		{
			get
			{
				return author_;
			}
			set
			{
				author_ = value;
			}
		}
		virtual public string Location
		{
			get
			{
				return location_;
			}
		}
		virtual public DateTime CreationDate
		{
			get
			{
				return creationDate_;
			}
			set
			{
				creationDate_ = value;
			}
		}
		virtual public DateTime LastModifiedDate
		{
			get
			{
				return lastModifiedDate_;
			}
			set
			{
				lastModifiedDate_ = value;
			}
		}
		virtual public DateTime LastAccessedDate
		{
			get
			{
				return lastAccessedDate_;
			}
			set
			{
				lastAccessedDate_ = value;
			}
		}
		virtual public string Comment
		{
			get
			{
				return comment_;
			}
			set
			{
				comment_ = value;
			}
		}
		virtual public string ThumbnailLocation
		{
			get
			{
				return thumbnailLocation_;
			}
			set
			{
				thumbnailLocation_ = value;
			}
		}
		public abstract void open();
		/// <summary>
		/// The new keyword hides Object.GetType. A call through a ContentObject reference returns
		/// this string, which Inquiry stores as ObjectType, while a call through an object
		/// reference still returns System.Type.
		/// </summary>
		public new abstract string GetType();
		public abstract string GetTableName();
		public abstract void Rename(string newName);		
	}
}
