using System;
using System.Collections;

namespace RalvaVan
{
	/// <summary>
	/// StringList is a class to represent a list of strings
	/// It is implemeted to be a wrapper of ArrayList so 
	/// you can add, get, delete string items in a list.
	/// This class can handel the generic syntax of
	/// "(item1,item2,item3...)" and convert string which has the syntex
	/// into a list, vise-versa.
	/// </summary>
	[Serializable()]
	public class StringList
	{
		private ArrayList sList_;

		private static string delimStr_ = ",";

		private static char[] delimiter_ =  delimStr_.ToCharArray();

		private string[] item_;

		/// <summary>
		/// Reads ToString's form back: "(a,b)" gives a and b. Pieces are split on commas and added
		/// as they are, without trimming, so "a, b" gives "a" and " b". The text "(NULL)" in any
		/// letter case gives an empty list.
		/// </summary>
		public StringList(string str)
		{						
			sList_ = new ArrayList();
			if(!str.ToUpper().Equals("(NULL)"))
			{
				if(str.StartsWith("(") && str.EndsWith(")"))
					str = str.Substring(1, str.Length - 2);
				item_ = str.Split(delimiter_);
				for(int i=0; i<item_.Length; i++)				
				{
					Add(item_[i]);
				}
			}
		}
		public StringList()
		{
			sList_ = new ArrayList();
		}
		/// <summary>
		/// Null, blank and duplicate strings are dropped. The duplicate check is exact and
		/// case-sensitive, so "A" and "a" are both kept.
		/// </summary>
		public void Add(string str)
		{
			if(!(str == null) && 
				!str.Trim().Equals("") && 
				sList_.IndexOf(str) == -1)
				sList_.Add(str);
		}
		public void Add(StringList sl)
		{
			for(int i=0; i<sl.Count; i++ )
				Add(sl[i]);
		}
		public void Remove(string str)
		{
			if(sList_.IndexOf(str) != -1)
				sList_.Remove(str);
		}

		/// <summary>
		/// An empty list gives "(NULL)", which the string constructor reads back as an empty list.
		/// The items a and b give "(a,b)".
		/// </summary>
		public override string ToString()
		{
			string str = null;
						
			if(IsEmpty())
			{
				return "(NULL)";
			}
			else
			{
				str = "(";
				for(int i=0; i<sList_.Count; i++)
				{
					if(i > 0)
						str = str + ",";
					str = str + sList_[i].ToString();
				}
				str = str + ")";		
				return str;
			}
		}

		public bool IsEmpty()
		{
			return (Count == 0 ? true : false);
		}

		public int IndexOf(string str)
		{
			return sList_.IndexOf(str);
		}

		/// <summary>
		/// Loops over the smaller list and looks each item up in the larger one. The result keeps
		/// the smaller list's order, or sl1's order when the counts are equal.
		/// </summary>
		public static StringList Intersection(StringList sl1, StringList sl2)
		{			
			StringList sl = null;
			StringList sl_tmp = null;
			string item = null;
			
			sl = new StringList();			
			
			// sl criterion MUST BE less number of elements than sl2.
			if(sl2.Count < sl1.Count)
			{
				sl_tmp = sl1;
				sl1 = sl2;
				sl2 = sl_tmp;
			}
			for(int i=0; i<sl1.Count; i++)
			{
				item = (string)sl1.sList_[i];
				if(sl2.sList_.Contains(item))
				{
					sl.Add(item);
				}
			}
			return sl;
		}
		
		public int Count
		{
			get
			{
				return sList_.Count;
			}
		}
		public string this[int pos]
		{
			get
			{
				// An index outside 0..Count-1 throws from the underlying ArrayList.
				return sList_[pos].ToString();
			}
		}
	}
}
