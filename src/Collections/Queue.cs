/*
 * Keeps an ordered list of items with an optional length cap, and lets chosen items be pinned to a
 * fixed index. Most mutating methods edit Content first. They then call _CheckFixedObjects, which
 * pulls each pinned item out and puts it back at its recorded index, and finally raise
 * SignalOnChange through _OnUpdated. Pins are index/object pairs kept sorted by index, and
 * removing a pinned item through RemoveObject shifts later pins down by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Collections
{
    public class Queue<T>
    {
        /// <summary>
        /// Receives this queue after a change. Removals made inside Push or MoveObject are not
        /// signalled separately.
        /// </summary>
        public Action<Queue<T>>                 SignalOnChange;
        /// <summary>
        /// The live list is public, so edits made to it directly bypass pinning and signals.
        /// </summary>
        public List<T>                          Content;

        private int                             m_maxLength;
        /// <summary>
        /// Pinned items, each with the Content index it must occupy, normally kept sorted by that
        /// index.
        /// </summary>
        private List<FixedObject<T>>            m_fixedObjects;

        /// <summary>
        /// The data list is copied rather than kept. maxLength then goes through the property, so
        /// an oversized list is cut from its end.
        /// </summary>
        public Queue(List<T> data = null, int maxLength = 0)
        {
            if(null != data)
            {
                Content = new List<T>(data);
            }
            else
            {
                Content = new List<T>();
            }
            
            m_fixedObjects  = new List<FixedObject<T>>();

            MaxLength       = maxLength;
        }

        // ACCESSORS
        public int          MaxLength
        {
            set
            {
                if(null == Content)
                { 
                    return;
                }
                
                // Zero means no cap. Otherwise items are dropped from the end until the count
                // fits: five items with a cap of three lose indices 4 and 3, then one signal is
                // raised.
                m_maxLength = value;

                if(0 == m_maxLength){ return; }

                int length = Length;
                if(length <= m_maxLength){ return; }
                
                while((length = Length) > m_maxLength)
                {
                    Content.RemoveAt(length - 1);
                }
                _OnUpdated();
            }
            get
            {
                return m_maxLength;
            }
        }
        public int          Length{ get{ return null != Content ? Content.Count : 0; } }
        public T            FirstObject{ get{ return ObjectAt(0); } }
        public T            LastObject{ get{ return ObjectAt(Length - 1); } }

        public void Dispose()
        {
            // Clears first, then nulls the lists and drops listeners. Afterwards Length is 0 and
            // most methods return false, -1 or default(T).
            Empty();

            Content = null;

            m_fixedObjects      = null;

            SignalOnChange      = null;
        }

        // DATA GETTER
        public T            ObjectAt(int index)
        {
            // Out-of-range or post-Dispose lookups return default(T) instead of throwing, so
            // FirstObject and LastObject are safe on an empty queue.
            if(null == Content || index < 0 || index >= Length)
            {
                return default(T);
            }
            return Content[index];
        }

        public bool         Contains(T obj)
        {
            return IndexOf(obj) > -1;
        }

        // PUSH
        public bool         Push(T obj, bool shouldForce = false)
        {
            // Null items are refused. Unless forced, an item already last returns false, an item
            // elsewhere is moved to the end, and a new item is refused at the cap. Forcing skips
            // these checks, so it may add a duplicate or exceed the cap.
            if(null == Content || null == obj){ return false; }

            if(!shouldForce)
            {
                int length = Length;
                int index  = IndexOf(obj);
                if(index > -1)
                {
                    if(index == length - 1){ return false; }

                    // This internal removal also drops any pin on the item, so pushing a pinned
                    // item releases it.
                    _RemoveObject(obj);
                }
                else
                if(m_maxLength > 0 && length == m_maxLength){ return false; }                                
            }

            Content.Add(obj);
            _CheckFixedObjects();

            _OnUpdated();

            return true;
        }

        // INSERT
        public bool         InsertObj(T obj, int index)
        {
            if(null == Content || null == obj || index < 0){ return false; }

            int length = Length;
            // An index past the end, or an empty queue, falls back to Push and its duplicate and
            // cap rules.
            if(0 == length || index >= length){ return Push(obj); }
            
            int currentIndex = IndexOf(obj);
            if(currentIndex > -1)
            {
                if(currentIndex == index){ return false; }

                // An existing item is relocated, not duplicated; MoveObject refuses if it is
                // pinned.
                return MoveObject(obj, index);
            }
            else
            if(m_maxLength > 0 && length == m_maxLength){ return false; }

            Content.Insert(index, obj);
            _CheckFixedObjects();

            _OnUpdated();
            return true;
        }

        // SWITCH
        public bool         SwitchObjects(T objOne, T objTwo)
        {
            if(null == Content || null == objOne || null == objTwo){ return false; }

            int indexOne = IndexOf(objOne);
            if(indexOne < 0){ return false; }

            int indexTwo = IndexOf(objTwo);
            if(indexTwo < 0){ return false; }

            if(indexOne == indexTwo){ return false; }

            if(IsFixed(objOne) || IsFixed(objTwo)){ return false; }

            int minIndex = Mathf.Min(indexOne, indexTwo);
            int maxIndex = Mathf.Max(indexOne, indexTwo);

            // Kept so the order can be restored if either move fails.
            List<T> prevContent = new List<T>(Content);

            // The item at the lower index moves to the higher index first, then the other one
            // moves to the lower index. With [A,B,C,D], swapping B and D gives [A,C,D,B], then
            // [A,D,C,B]. Each move raises its own signal, so a swap raises three.
            if(!MoveObject(minIndex == indexOne ? objOne : objTwo, maxIndex) ||
               !MoveObject(minIndex == indexOne ? objTwo : objOne, minIndex))
            {
                Content = prevContent;
                return false; 
            }

            _CheckFixedObjects();

            _OnUpdated();

            return true;
        }

        // MOVE
        public bool         MoverObjectToFirst(T obj)
        {
            return MoveObject(obj, 0);
        }

        public bool         MoverObjectToLast(T obj)
        {
            // int.MaxValue is always past the end, so MoveObject takes its append branch.
            return MoveObject(obj, int.MaxValue);
        }

        public bool         MoveObject(T obj, int index)
        {
            if(null == Content || null == obj || index < 0){ return false; }

            // Pinned items cannot be moved. The index applies after the item is taken out: moving
            // A in [A,B,C] to 2 leaves [B,C] of length 2, so A is appended to give [B,C,A].
            if(IsFixed(obj)){ return false; }

            if(!_RemoveObject(obj))
            {
                return false;
            }

            int length = Length;
            if(index >= length)
            {
                Debug.LogError("Adding " + obj + " as last");
                Content.Add(obj); 
            }
            else
            {
                Content.Insert(index, obj);
            }

            // Re-seating pins can push the moved item off its requested index. With B pinned at 1
            // in [A,B,C], moving C to 0 gives [C,A,B], and re-seating B yields [C,B,A].
            _CheckFixedObjects();

            _OnUpdated();

            return true;
        }

        // POP / SHIFT
        public T            Pop()
        {
            // Pop and Shift remove through the public RemoveObject, so pins after a removed pinned
            // item shift down and the change is signalled.
            T obj = LastObject;

            if(null == obj){ return default(T); }

            if(!RemoveObject(obj)){ return default(T); }
            
            return obj;
        }

        public T            Shift()
        {
            T obj = FirstObject;

            if(null == obj){ return default(T); }

            if(!RemoveObject(obj)){ return default(T); }

            return obj;
        }

        // FIX
        public bool         FixObject(T obj)
        {
            if(null == Content || null == m_fixedObjects || null == obj){ return false; }

            if(IsFixed(obj)){ return false; }

            int index = IndexOf(obj);
            if(index < 0){ return false; }

            // The pin stores the item's current position, which every later _CheckFixedObjects
            // call restores.
            FixedObject<T> fixedObj = new FixedObject<T>(index, obj);

            m_fixedObjects.Add(fixedObj);

            _CheckFixedObjects();

            _OnUpdated();

            return true;
        }

        public bool         UnfixObject(T obj)
        {
            // The item keeps its current position, and no signal is raised.
            return _UnFixObject(obj, false);
        }

        public bool         IsFixed(T obj)
        {
            return _IndexOfFixedObject(obj) > -1;
        }

        // INDEX OF
        public int          IndexOf(T obj)
        {
            if(null == Content || null == obj){ return -1; }

            int length = Length;
            if(length == 0){ return -1; }

            // List.IndexOf matches by equality and returns the first match.
            return Content.IndexOf(obj);
        }

        // REMOVE
        public bool         RemoveObject(T obj)
        {
            return _RemoveObject(obj, true);
        }

        private bool        _RemoveObject(T obj, bool shouldResetFixedObjects = false)
        {
            if(null == Content || null == obj){ return false; }

            int index = IndexOf(obj);
            if(index < 0){ return false; }

            _UnFixObject(obj, shouldResetFixedObjects);

            // Looked up again because unpinning re-seats pinned items and can move obj.
            index = IndexOf(obj);
            if(index < 0){ return false; }

            Content.RemoveAt(index);    
            // Only the public path signals here; Push and MoveObject signal once after their own
            // insert.
            if(shouldResetFixedObjects) 
            {
                _OnUpdated(); 
            }

            return true;
        }

        // EMPTY
        public void         Empty()
        {
            // Items and pins are cleared without raising a signal.
            if(null != Content)
            {
                Content.Clear();
            }

            if(null != m_fixedObjects)
            {
                m_fixedObjects.Clear();
            }
        }

        // SORT
        public bool         Sort(IComparer<T> comparer)
        {
            if(null == Content || null == comparer){ return false; }

            // The old order is copied so the method can tell whether sorting plus re-seating pins
            // changed anything.
            List<T> prevContent = new List<T>(Content);

            Content.Sort(comparer);
            _CheckFixedObjects();

            int length = prevContent.Count;
            for (int i = 0; i < length; i++)
            {
                T obj1 = prevContent[i];
                T obj2 = Content[i];

                if(null == obj1 || null == obj2)
                {
                    continue;
                }

                // The first position whose items differ by Equals raises one signal and returns
                // true. Positions where either item is null are skipped, and an unchanged order
                // returns false silently.
                if(!obj1.Equals(obj2))
                {
                    prevContent.Clear();
                    prevContent = null;

                    _OnUpdated();
                    return true;
                }   
            }
            
            prevContent.Clear();
            prevContent = null;
            return false;
        }

        private bool        _UnFixObject(T obj, bool shouldResetFixedObjects)
        {
            if(null == Content || null == m_fixedObjects || null == obj){ return false; }

            int objIndex = IndexOf(obj);
            if(objIndex < 0){ return false; }

            int fixedObjectIndex = _IndexOfFixedObject(obj);
            if(fixedObjectIndex < 0){ return false; }

            FixedObject<T> fixedObj = m_fixedObjects[fixedObjectIndex];

            m_fixedObjects.RemoveAt(fixedObjectIndex);

            int length = m_fixedObjects.Count;
            // With a reset, the item is about to leave Content, so each pin after it moves down
            // one index. Pins B@1 and C@2 in [A,B,C]: C becomes 1, re-seating gives [A,C,B], then
            // _RemoveObject drops B, leaving [A,C].
            if(shouldResetFixedObjects)
            {
                FixedObjectsSorter<T> comparer = new FixedObjectsSorter<T>();
                m_fixedObjects.Sort(comparer);

                for (int i = fixedObjectIndex; i < length; i++)
                {
                    fixedObj = m_fixedObjects[i];
                    fixedObj.Index--;
                    m_fixedObjects[i] = fixedObj;
                }

                _CheckFixedObjects(false);
            }
            else
            {
                _CheckFixedObjects(true);
            }
            return true;
        }

        private bool        _CheckFixedObjects(bool shouldSort=true)
        {
            if(null == m_fixedObjects || null == Content){ return false; }

            if(shouldSort)
            {
                FixedObjectsSorter<T> comparer = new FixedObjectsSorter<T>();
                m_fixedObjects.Sort(comparer);
            }

            int length = m_fixedObjects.Count;
            FixedObject<T> fixedObj;

            T fixedT;
            int fixedIndex;
            int prevIndex;
            // The first pass drops pins with a null object and pulls every pinned item out of
            // Content. i and length step back so the entry after a dropped pin is not skipped.
            for (int i = 0; i < length; i++)
            {
                fixedObj = m_fixedObjects[i];
                if(null == fixedObj.Object)
                {
                    m_fixedObjects.RemoveAt(i);

                    i--;
                    length--;

                    continue;
                }

                fixedIndex  = fixedObj.Index;
                fixedT      = fixedObj.Object;

                prevIndex   = IndexOf(fixedT);
                if(prevIndex > -1)
                {
                    Content.RemoveAt(prevIndex);
                }
            }

            // The second pass reinserts in ascending index order, so earlier inserts are in place
            // before later ones land. An index at or past the length appends instead: [B,A,C,D]
            // with A pinned at 0 and C at 3 becomes [B,D], then [A,B,D], then [A,B,D,C].
            for (int i = 0; i < length; i++)
            {
                fixedObj    = m_fixedObjects[i];
                fixedIndex  = fixedObj.Index;
                fixedT      = fixedObj.Object;

                if(fixedIndex >= Length)
                {
                    Content.Add(fixedT);
                }
                else
                {
                    Content.Insert(fixedIndex, fixedT);
                }
            }

            return true;
        }

        private int         _IndexOfFixedObject(T obj)
        {
            if(null == obj){ return -1; }

            // The result is a position in m_fixedObjects, not in Content.
            int length = m_fixedObjects.Count;
            FixedObject<T> fixedObj;
            for (int i = 0; i < length; i++)
            {
                fixedObj = m_fixedObjects[i];
                if(null == fixedObj.Object)
                {
                    continue;
                }

                if(!obj.Equals(fixedObj.Object)){ continue; }

                return i;
            }

            return -1;
        }

        // DISPATCHING
        private void        _OnUpdated()
        {
            if(null != SignalOnChange)
            {
                SignalOnChange(this);
            }
        }
    }

    /// <summary>
    /// Pairs a pinned item with its Content index. As a struct, entries are copied out of the list,
    /// changed and written back, as _UnFixObject does.
    /// </summary>
    struct FixedObject<T>
    {
        public int  Index;
        public T    Object;

        public FixedObject(int index, T obj)
        {
            Index       = index;
            Object      = obj;
        }

        public bool     IsObject(T obj)
        {
            if(null == obj || null == Object)
            {
                return false;
            }
            
            return obj.Equals(Object);
        }

        public bool     Equals(FixedObject<T> fixedObj)
        {
            if(null == Object)
            {
                if(null == fixedObj.Object)
                {
                    return Index == fixedObj.Index;
                }

                return false;
            }

            return Index == fixedObj.Index && Object.Equals(fixedObj.Object);
        }

        public override bool Equals(object obj)
        {
            if(!(obj is FixedObject<T>))
            {
                return false;
            }

            return Equals((FixedObject<T>)obj);
        }

        public override int GetHashCode()
        {
            // Index and object hashes are combined with XOR, with the index alone for a null
            // object, matching Equals.
            if(null == Object)
            {
                return Index.GetHashCode();
            }

            return Index.GetHashCode() ^ Object.GetHashCode();
        }
    }

    /// <summary>
    /// Orders pins by ascending Index, which the reinsertion pass depends on; the non-generic
    /// Compare casts, so it throws for other types.
    /// </summary>
    class FixedObjectsSorter<T> : IComparer, IComparer<FixedObject<T>>
    {

        public FixedObjectsSorter()
        {

        }

        public int  Compare(FixedObject<T> data1, FixedObject<T> data2)
        {
            return data1.Index < data2.Index ? -1 : (data1.Index > data2.Index ? 1 : 0);
        }

        int     IComparer.Compare(object data1, object data2)
        {
            return Compare((FixedObject<T>)data1, (FixedObject<T>)data2);
        }
    }
}
