/*
 * Wraps a dictionary and adds lookup in both directions plus an array of its values for filling a
 * combo box. GetKey and GetValue scan the entries in order and return the first match, or the
 * type's default when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace MW_HouseholdLedger
{
    public class MW_Dictionary<T1,T2> : IDisposable
    {
        private Dictionary<T1, T2> m_Data;

        /// <summary>
        /// Clears the dictionary that was passed in, so the caller's dictionary is emptied too.
        /// </summary>
        public void Dispose()
        {
            m_Data.Clear();
        }

        public MW_Dictionary(Dictionary<T1,T2> data)
        {
            if(m_Data != null)
            {
                m_Data.Clear();
            }

            m_Data = data;
        }

        /// <summary>
        /// Clears the previous dictionary before replacing it, so any other holder of that
        /// dictionary sees it emptied.
        /// </summary>
        public void Set(Dictionary<T1, T2> data)
        {
            m_Data.Clear();

            m_Data = data;
        }
        /// <summary>
        /// Several keys can share one value; only the first one found is returned.
        /// </summary>
        public T1 GetKey(T2 value)
        {
            T1 pIdx = default(T1);

            foreach (KeyValuePair<T1, T2> kvp in m_Data)
            {
                if (kvp.Value.Equals(value))
                {
                    pIdx = kvp.Key;
                    break;
                }
            }

            return pIdx;
        }

        public T2 GetValue(T1 key)
        {
            T2 pValue = default(T2);

            foreach (KeyValuePair<T1, T2> kvp in m_Data)
            {
                if (kvp.Key.Equals(key))
                {
                    pValue = kvp.Value;
                    break;
                }
            }
            
            return pValue;
        }

        /// <summary>
        /// Copies the values into an array in the dictionary's enumeration order, one slot per
        /// entry.
        /// </summary>
        public T2[] SetCombo()
        {
            int nLoop = 0;
            T2[] Temp = new T2[m_Data.Count];

            foreach (KeyValuePair<T1, T2> kvp in m_Data)
            {
                Temp[nLoop] = kvp.Value;
                nLoop++;
            }

            return Temp;
        }
    }
}
