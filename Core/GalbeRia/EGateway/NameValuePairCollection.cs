/*
 * Keeps an ordered list of string name/value pairs, with typed Insert and Get overloads that
 * convert longs, ints and bools to and from their text form. Insert always appends, so one name
 * can occur more than once. Get scans from the front and returns the first match. GetName and
 * GetValue walk the list by position.
 */
using System;
using System.Collections;


namespace GalbeRia.EGateway
{
	/// <summary>
	/// A single name/value pair.
	/// </summary>
	public class NameValuePair
	{
		public NameValuePair()
		{
		}

        public string mName;
        public string mValue;
	}

    public class NameValuePairCollection
    {
        /// <summary>
        /// Items are always NameValuePair objects in insertion order; Init empties the list without
        /// replacing it.
        /// </summary>
        private ArrayList mNameValuePairs;
        public NameValuePairCollection()
        {
            mNameValuePairs = new ArrayList();
        }

        public void Init()
        {
            mNameValuePairs.Clear();
        }

        public int Size()
        {
            return mNameValuePairs.Count;
        }

        /// <summary>
        /// Never checks for an existing name: inserting "a" twice keeps both pairs, and Get only
        /// ever sees the first.
        /// </summary>
        public bool Insert(string name, string v)
        {
            if (mNameValuePairs == null)
            {
                return false;
            }
            NameValuePair pair = new NameValuePair();
            pair.mName = name;
            pair.mValue = v;
            mNameValuePairs.Add(pair);
            return true;
        }

        public bool Insert(string name, long v)
        {
            return Insert(name, v.ToString());
        }

        /// <summary>
        /// Bools are stored as "1" or "0", which the bool Get reads back through the int overload.
        /// </summary>
        public bool Insert(string name, bool v)
        {
            int ival = 0;
            if (v)
                ival = 1;
            return Insert(name, ival.ToString());
        }

        /// <summary>
        /// Case-sensitive ordinal comparison through string equality; on a miss v is left unchanged
        /// and false is returned.
        /// </summary>
        public bool Get(string name, ref string v)
        {
            foreach (NameValuePair nv in mNameValuePairs)
            {
                if (nv.mName == name)
                {
                    v = nv.mValue;
                    return true;
                }
            }
            return false;
        }

        public bool Get(string name, ref long v)
        {
            string sv = "";
            if (!Get(name, ref sv))
                return false;
            // Text that is not a number, such as "abc", makes Convert.ToInt64 throw instead of
            // returning false.
            v = Convert.ToInt64(sv);
            return true;
        }

        public bool Get(string name, ref int v)
        {
            string sv = "";
            if (!Get(name, ref sv))
                return false;
            v = Convert.ToInt32( sv );
            return true;
        }

        /// <summary>
        /// Any nonzero number is true, so a stored "2" reads as true; stored text like "true" fails
        /// in Convert.ToInt32 and throws.
        /// </summary>
        public bool Get(string name, ref bool v)
        {
            int ival = 0;
            if (!Get(name, ref ival))
                return false;
            v = false;
            if (ival != 0)
                v = true;
            return true;
        }

        /// <summary>
        /// An index at or past the end gives an empty string, but a negative index reaches the
        /// ArrayList indexer, which throws.
        /// </summary>
        public string GetName( int index )
        {
            string sResult = "";
            if (mNameValuePairs == null)
            {
                return sResult;
            }
            if (index >= mNameValuePairs.Count)
            {
                return sResult;
            }
            return ((NameValuePair)mNameValuePairs[index]).mName;
        }

        public string GetValue( int index )
        {
            string sResult = "";
            if (mNameValuePairs == null)
            {
                return sResult;
            }
            if (index >= mNameValuePairs.Count)
            {
                return sResult;
            }
            return ((NameValuePair)mNameValuePairs[index]).mValue;
        }
    }
}
