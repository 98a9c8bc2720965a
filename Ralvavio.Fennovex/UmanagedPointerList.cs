using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralvavio.Fennovex
{
    /// <summary>
    /// Allows to manage unmanaged pointers in DLL
    /// </summary>
    public class UmanagedPointerList : IDisposable
    {
        private object _lock { get; set; } = new object();

        private List<IntPtr> _list = new List<IntPtr>();


        /// <summary>
        /// A zero pointer is neither freed nor removed, so it remains in the list.
        /// </summary>
        private void FreeItemAndRemove(ref IntPtr item, int index)
        {
            if (item == IntPtr.Zero)
            {
                return;
            }
            Marshal.FreeHGlobal(item);
            item = IntPtr.Zero;
            _list.RemoveAt(index);
        }

       
        private void ClearAll()
        {
            // The loop runs backwards so that RemoveAt never shifts entries that have not been
            // visited yet.
            for (int index = _list.Count - 1; index != -1; index--)
            {
                var item = _list[index];
                // item is a local copy, so zeroing it does not change the list entry.
                FreeItemAndRemove(ref item, index);
            }
            
            GC.Collect();
        }

        /// <summary>
        /// Needs to be called after pointer transfer to transaction manager
        /// </summary>
        /// <param name="item"></param>
        public void Add(ref IntPtr item)
        {
            // Earlier pointers are freed before the new one is stored, which leaves only the
            // latest buffer valid.
            lock (_lock)
            {
                ClearAll();
                _list.Add(item);
            }
        }

        /// <summary>
        /// DLL will call this method upon his unloading to clear all pointers
        /// </summary>
        public void Dispose()
        {
            // After Dispose the list is empty but can still accept new pointers.
            ClearAll();
        }
       
    }
}
