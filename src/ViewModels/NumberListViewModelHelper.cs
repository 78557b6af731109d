/*
 * Defines an id and phone-number pair, and a generic list wrapper that passes every IList<T>
 * member straight to the list given to its constructor. The wrapper keeps no state of its own, so
 * reads and changes through it act on that same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Nokia.SpamFilter.UI.ViewModels
{
    
    /// <summary>
    /// Holds one id and one phone number. The parameterless constructor lets both properties be
    /// filled in later.
    /// </summary>
    public class NumbersListINfo
    {
        public string PhoneNumber
        { get; set; }
        public string Id
        { get; set; }
        
        public NumbersListINfo() { }

        /// <summary>
        /// Takes the id first and the phone number second. Both are strings, so passing them in the
        /// wrong order still compiles.
        /// </summary>
        public NumbersListINfo(string id, string phonenumber)
        {
            PhoneNumber = phonenumber;
            Id = id;  
        }
    }

    public class VirtualizedDataSource<T> :IList<T>
    {
       /// <summary>
       /// Holds a reference to the caller's list, not a copy, so changes made through the wrapper
       /// or the original list are seen by both.
       /// </summary>
       IList<T> _allBlockedMessage;
        /// <summary>
        /// The argument is not checked for null. A null list only fails when a member is first
        /// used.
        /// </summary>
        public VirtualizedDataSource(IList<T> blockedMessages)
        {
            _allBlockedMessage = blockedMessages;
        }
        #region IList<T> Members

        public int IndexOf(T item)
        {
            return _allBlockedMessage.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _allBlockedMessage.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _allBlockedMessage.RemoveAt(index);
        }

        public T this[int index]
        {
            get
            {
                return _allBlockedMessage[index];
            }
            set
            {
                _allBlockedMessage[index] = value;
            }
        }
        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            _allBlockedMessage.Add(item);
        }

        public void Clear()
        {
            _allBlockedMessage.Clear();
        }

        public bool Contains(T item)
        {
            return _allBlockedMessage.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _allBlockedMessage.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _allBlockedMessage.Count;
            }
        }

        /// <summary>
        /// Reports the wrapped list's value. When that list is read-only, it rejects changes
        /// itself; the wrapper adds no check.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _allBlockedMessage.IsReadOnly;
            }
        }

        public bool Remove(T item)
        {
            return _allBlockedMessage.Remove(item);
        }
        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return _allBlockedMessage.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _allBlockedMessage.GetEnumerator();
        }

        #endregion
    }
}
