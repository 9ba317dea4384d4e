using System;
using System.Data.SqlClient;
using System.Web;

namespace RalvaVan
{
	/// <summary>
	/// Represents a content object conference.
	/// 
	/// A conference is used to manage collections of shared information.
	/// 
	/// Each conference has a message.  A message is connected to a
	/// document that is linked via an attachment.
	/// 
	/// Conference objects are critical to the RalvaVan KB CSCW features,
	/// which are referred to as the RalvaVan KB ARchive.  The conference
	/// object acts as a container for a group of messages.  The messages
	/// are similar to email messages with document attachments.  The
	/// advantage over email is that the KB ARchive is a persistent environment.
	/// The conferences in a KB can be separated depending on permissions
	/// and groups.
	/// </summary>
	[Serializable]
	public abstract class Conference : ContentObject
	{
		#region "Constructors"
		
		public Conference(string sLocID) : base(sLocID)
		{
		}

		public Conference() : base()
		{
		}
		#endregion

		/// <summary>
		/// Code for polymorphic use of ContentObject
		/// </summary>
		public override void open()
		{
			return;
		}

        /// <summary>
        /// Instance access to the static Type, so code holding a ContentObject gets the conference
        /// type. This replaces the base class's method, not object.GetType.
        /// </summary>
        public override string GetType()
        {
            return Type;
        }

        public override string GetTableName()
        {
            return TableName;
        }

		#region "Static properties"
        /// <summary>
        /// Type property that refers to this content object type
        /// </summary>
        public static string Type
        {
            get
            {
                return (DatabaseClient.getConfigValue("ConferenceObject", "Type"));
            }
        }

		/// <summary>
		/// DBConnectionString property
		/// </summary>
		public static string DBConnectionString
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "ConnectionString"));
			}
		}

		/// <summary>
		/// TableName property
		/// </summary>
		public static string TableName
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "TableName"));
			}
		}

		/// <summary>
		/// LocalIDFields property
		/// </summary>
		public static string LocalIDField
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "LocalIDField"));
			}
		}

		/// <summary>
		/// DescriptionField property
		/// </summary>
		public static string DescriptionField
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "DescriptionField"));
			}
		}


		/// <summary>
		/// PropertyField1 property
		/// </summary>
		public static string PropertyField1
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField1"));
			}
		}

		/// <summary>
		/// PropertyField1Title property
		/// </summary>
		public static string PropertyField1Title
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField1Title"));
			}
		}

		/// <summary>
		/// PropertyField2 property
		/// </summary>
		public static string PropertyField2
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField2"));
			}
		}

		/// <summary>
		/// PropertyField2Title property
		/// </summary>
		public static string PropertyField2Title
		{
			get
			{
				return (DatabaseClient.getConfigValue("ConferenceObject", "PropertyField2Title"));
			}
		}
		#endregion		

	}
}
