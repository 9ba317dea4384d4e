/*
 * Keeps a per-user paste buffer in two places: the PasteBuffer rows in the database, each tagged
 * with the current Windows user name, and an in-memory DataTable copy. Adds write straight to the
 * database through parameterized inserts. RemoveObjects deletes rows by GlobalID in the database
 * and then in the local table. Refresh fills the local copy from whatever the OnRefresh handler
 * returns. Clear writes deletions back through the adapter passed to SetDataAdapter, so Refresh
 * and SetDataAdapter must both be called before Clear. Every database method shares the inherited
 * command fields.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace RalvaVan
{
	[Serializable]
	public class Pocket:DatabaseClient
	{
		public Pocket()
		{
		}

		/// <summary>
		/// Resolves GlobalID inside the same batch from the GlobalID table by local ID and type. If
		/// no row matches, the T-SQL variable stays NULL and NULL is inserted.
		/// </summary>
		public void AddObject(string locID, string objType, string objValue)
		{
			try
			{
				// Opened here and closed in finally, so the connection is released even when the
				// insert throws.
				OpenConnection();

				// TOP 1 picks a single GlobalID when several rows share the same local ID and
				// type.
				DBCommandString_ = "\tDECLARE @pGlobalID bigint\t" +
					"\tSELECT TOP 1 @pGlobalID=GlobalID FROM GlobalID WHERE LocalID=@pLocalID AND [Type]=@pObjType\t" +
					"\tINSERT INTO PasteBuffer\t" +
					"\t\t(GlobalID, LocalID, ObjectType, Value, UserName)\t" +
					"\tVALUES(@pGlobalID, @pLocalID, @pObjType, @pObjValue, @pUserName)\t";

				DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pLocalID", SqlDbType.BigInt );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = locID;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pObjType", SqlDbType.SmallInt );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = objType;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pObjValue", SqlDbType.NVarChar, 3400 );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = objValue;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pUserName", SqlDbType.NVarChar, 255 );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = WindowsIdentity.GetCurrent().Name;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pSelected", SqlDbType.Bit );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = "true";

				DBCommand_.ExecuteNonQuery();
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				CloseConnection();
			}
		}

		/// <summary>
		/// This overload takes GlobalID from its caller, where the other looks it up by local ID and
		/// type, and stores the row with the selected flag on.
		/// </summary>
		public void AddObject(string sGlobalID,
								string locID,
								string objType,
								string objValue)
		{
			try
			{
				OpenConnection();

				DBCommandString_ = "\tINSERT INTO PasteBuffer\t" +
					"\t\t(GlobalID, LocalID, ObjectType, Value, UserName, Selected)\t" +
					"\tVALUES(@pGlobalID, @pLocalID, @pObjType, @pObjValue, @pUserName, @pSelected)\t";

				DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);
				DBCommandParameter_ = DBCommand_.Parameters.Add("@pGlobalID", SqlDbType.BigInt );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = sGlobalID;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pLocalID", SqlDbType.BigInt );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = locID;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pObjType", SqlDbType.SmallInt );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = objType;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pObjValue", SqlDbType.NVarChar, 3400 );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = objValue;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pUserName", SqlDbType.NVarChar, 255 );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = WindowsIdentity.GetCurrent().Name;

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pSelected", SqlDbType.Bit );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = "true";

				DBCommand_.ExecuteNonQuery();
			}
			catch(Exception)
			{
				throw;
			}
			finally
			{
				CloseConnection();
			}
		}

		/// <summary>
		/// Deletes every listed GlobalID with one statement, then removes the same rows from the
		/// loaded table so the local copy matches without a Refresh.
		/// </summary>
		public void RemoveObjects(StringList sl)
		{
			DataView dv = null;

			int i;

			try
			{
				OpenConnection();

				long[] ids = ParseIDs(sl);
				string paramList = "";
				string filterList = "";

				// For ids {5, 9} this builds paramList "@pGlobalID0, @pGlobalID1" for the SQL and
				// filterList "5, 9" for the DataView, because a RowFilter takes literal values,
				// not parameters.
				for(int k = 0; k < ids.Length; k++)
				{
					if(k > 0)
					{
						paramList += ", ";
						filterList += ", ";
					}
					paramList += "@pGlobalID" + k;
					filterList += ids[k].ToString();
				}

				DBCommandString_ = "\tDELETE FROM PasteBuffer\t" +
					"\tWHERE GlobalID IN (" + paramList + ")";		

				DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);

				for(int k = 0; k < ids.Length; k++)
				{
					DBCommandParameter_ = DBCommand_.Parameters.Add("@pGlobalID" + k, SqlDbType.BigInt );
					DBCommandParameter_.Direction = ParameterDirection.Input;
					DBCommandParameter_.Value = ids[k];
				}

				DBCommandParameter_ = DBCommand_.Parameters.Add("@pUserName", SqlDbType.NVarChar, 255 );
				DBCommandParameter_.Direction = ParameterDirection.Input;
				DBCommandParameter_.Value = WindowsIdentity.GetCurrent().Name;

				DBCommand_.ExecuteNonQuery();

				// CurrentRows leaves out rows already marked deleted, so only live rows are
				// matched.
				dv = new DataView(table_, "GlobalID IN (" + filterList + ")", "", DataViewRowState.CurrentRows);

				i = 0;
				// i never changes. Each Delete(0) moves the first row into the Deleted state,
				// where it drops out of this CurrentRows view and Count shrinks, so the loop ends
				// when the view is empty.
				while(i < dv.Count)
				{
					dv.Delete(0);
				}
				// The rows are gone from the database already: accepted, they leave the table.
				table_.AcceptChanges();
			}
			catch(Exception)
			{
			}
			finally
			{
				CloseConnection();
			}
		}

		/// <summary>
		/// Turns the list's text form into numbers. For example, "('12', '7')" loses its
		/// parentheses, splits on commas, and each part is trimmed of spaces and quotes, giving
		/// [12, 7]. An empty or non-numeric part makes long.Parse throw.
		/// </summary>
		private static long[] ParseIDs(StringList sl)
		{
			string text = sl.ToString().Trim();
			if(text.StartsWith("(") && text.EndsWith(")"))
			{
				text = text.Substring(1, text.Length - 2);
			}

			string[] parts = text.Split(',');
			long[] ids = new long[parts.Length];
			for(int k = 0; k < parts.Length; k++)
			{
				ids[k] = long.Parse(parts[k].Trim().Trim('\'').Trim());
			}
			return ids;
		}

		/// <summary>
		/// Works only in the database: table_ still holds the removed rows until the next Refresh.
		/// </summary>
		public void RemoveSelected()
		{
			OpenConnection();

			DBCommandString_ = "\tDELETE FROM PasteBuffer\t" +
				"\tWHERE\t" +
				"\tUserName=@pUserName" +
				"\tAND Selected=1\t";		

			DBCommand_ = new SqlCommand(DBCommandString_, DBConnection_);

			DBCommandParameter_ = DBCommand_.Parameters.Add("@pUserName", SqlDbType.NVarChar, 255 );
			DBCommandParameter_.Direction = ParameterDirection.Input;
			DBCommandParameter_.Value = WindowsIdentity.GetCurrent().Name;

			DBCommand_.ExecuteNonQuery();

			CloseConnection();
		}

		/// <summary>
		/// The owner loads the paste buffer and returns it through OnRefresh; the adapter that
		/// filled it is handed over with SetDataAdapter, so that Clear can write back.
		/// </summary>
		public void Refresh()
		{
			// With no handler attached, ds_ and table_ keep their previous values, which are null
			// before the first successful call.
			if(OnRefresh != null)
			{
				ds_ = OnRefresh(this, EventArgs.Empty);
				table_ = ds_.Tables[0];
			}
		}
		
		public void SetDataAdapter(SqlDataAdapter dbAdapter)
		{
			DBAdapter_ = dbAdapter;
		}
		

		/// <summary>
		/// Rows are marked deleted, not dropped, so that the adapter deletes them in the database.
		/// </summary>
		public void Clear()
		{
			// Select() returns an array copy, so marking rows deleted does not change the
			// collection being enumerated.
			foreach(DataRow row in table_.Select())
				row.Delete();
			DBAdapter_.Update(ds_);
		}
		

		

		#region Properties					

		public DataTable Table
		{
			get{return table_;}
		}

		/// <summary>
		/// Builds a StringList of the GlobalIDs of live rows whose ObjectType equals KeyString.Type
		/// and returns its text form.
		/// </summary>
		public string KeyStringIDs
		{
			get
			{
				DataView dv = null;
				int i;
				StringList sl = null;

				dv = new DataView(table_, "ObjectType=" + KeyString.Type, "", DataViewRowState.CurrentRows);

				sl = new StringList();
				i = 0;

				while(i < dv.Count)
				{
					sl.Add(dv[i]["GlobalID"].ToString());
					i++;
				}

				return sl.ToString();
			}
		}

		/// <summary>
		/// Rows.Count also counts rows marked deleted but not yet accepted, so after a delete this
		/// can exceed KeyStringCount plus ContentObjectCount, which count only current rows.
		/// </summary>
		public int ObjectCount
		{
			get
			{
				return (table_ == null) ? 0 : table_.Rows.Count;
			}
		}

		public int KeyStringCount
		{
			get
			{
				DataView dv = null;

				dv = new DataView(table_, "ObjectType=" + KeyString.Type, "", DataViewRowState.CurrentRows);

				return(dv.Count);
			}
		}

		public int ContentObjectCount
		{
			get
			{
				DataView dv = null;

				// The complement of KeyStringCount: every current row whose type is not the
				// key-string type.
				dv = new DataView(table_, "ObjectType <> " + KeyString.Type, "", DataViewRowState.CurrentRows);

				return(dv.Count);
			}
		}

		public int Count
		{
			get
			{
				return (table_ == null) ? 0 : table_.Rows.Count;
			}
		}

		#endregion

		#region Events
		/// <summary>
		/// field:NonSerialized keeps the handler's subscribers out of serialization of this
		/// [Serializable] class.
		/// </summary>
		[field:NonSerialized()] public event PocketRefreshEventHandler OnRefresh;
		#endregion

		#region Data Members
		/// <summary>
		/// Set only by Refresh. ObjectCount and Count check it for null; the view-based properties
		/// use it directly.
		/// </summary>
		private DataTable table_ = null;

		private DataSet ds_;
		#endregion
	}
}
