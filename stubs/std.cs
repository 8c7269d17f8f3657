// Stand-in for the native caller's std::set, which can't be had here: an ordered set of
// (UID, CN) pairs of null-terminated UTF-16 strings in native memory, walked from begin() to end().
using System;
using System.Runtime.InteropServices;
using std.impl;

namespace std.impl
{
    internal unsafe struct pair2
    {
        public char* first;
        public char* second;
    }
}

namespace std
{
    // A zeroed set2 is an empty set.
    internal unsafe struct set2
    {
        pair2* _pairs;
        Int32 _size;

        // Keeps the pairs ordered (ordinal, first then second) and skips a pair already there.
        public void insert(String first, String second)
        {
            Int32 i = 0;

            while (i < _size)
            {
                Int32 cmp = String.CompareOrdinal(new String(_pairs[i].first), first);
                if (cmp == 0)
                {
                    cmp = String.CompareOrdinal(new String(_pairs[i].second), second);
                }
                if (cmp == 0)
                {
                    return;
                }
                if (cmp > 0)
                {
                    break;
                }
                ++i;
            }

            Int32 bytes = (_size + 1) * sizeof(pair2);
            _pairs = (pair2*)((_pairs == null) ? Marshal.AllocHGlobal(bytes) : Marshal.ReAllocHGlobal((IntPtr)_pairs, (IntPtr)bytes));

            for (Int32 j = _size; j > i; --j)
            {
                _pairs[j] = _pairs[j - 1];
            }

            _pairs[i].first = (char*)Marshal.StringToHGlobalUni(first);
            _pairs[i].second = (char*)Marshal.StringToHGlobalUni(second);
            ++_size;
        }

        public Int32 size()
        {
            return _size;
        }

        public pair2* begin()
        {
            return _pairs;
        }

        public pair2* end()
        {
            return _pairs + _size;
        }
    }
}
