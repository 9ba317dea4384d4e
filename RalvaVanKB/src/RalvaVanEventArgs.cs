using System;

namespace RalvaVan
{
	/// <summary>
	/// Names what a table asks its owner for, such as "Collection", "KeyString" or "ByString".
	/// </summary>
	[Serializable]
	public class RalvaVanEventArgs : EventArgs
	{
		private string argument_;

		public RalvaVanEventArgs(string argument)
		{
			argument_ = argument;
		}

		public string RalvaVanArgument
		{
			get { return argument_; }
		}
	}

	/// <summary>
	/// The object an inquiry event is about, and its new value for a rename or a new object.
	/// </summary>
	[Serializable]
	public class RalvaVanObjectEventArgs : EventArgs
	{
		private string globalID_;
		private string localID_;
		private string objectType_;
		private string newValue_;

		public RalvaVanObjectEventArgs(string gID, string objType)
			: this(gID, "", objType, "")
		{
		}

		public RalvaVanObjectEventArgs(string gID, string lID, string newValue)
			: this(gID, lID, "", newValue)
		{
		}

		public RalvaVanObjectEventArgs(string gID, string lID, string objType, string newValue)
		{
			globalID_ = gID;
			localID_ = lID;
			objectType_ = objType;
			newValue_ = newValue;
		}

		public string GlobalID
		{
			get { return globalID_; }
		}

		public string LocalID
		{
			get { return localID_; }
		}

		public string ObjectType
		{
			get { return objectType_; }
		}

		public string NewValue
		{
			get { return newValue_; }
		}
	}
}
