/*
 * Plain data holders for screen sharing. A whiteboard item pairs its code with packet bytes, a
 * bitmap part pairs a position with bytes, and a batch update groups size bytes, parts and
 * whiteboard items. Dispose only drops references.
 */
using System.Collections.Generic;
using LansaLin.Client;

namespace LansaLin.Screen
{
    class MouseBoardDataStruct
    {
        public PACKET.WHITEBOARD_CODE wbcode;
        public byte[] bytes;
    }

    class BitmapPartStruct : System.IDisposable
    {
        public int pos;
        public byte[] bytes;

        public void Dispose()
        {
            bytes = null;
            System.GC.SuppressFinalize(this);
        }
    }

    class ScreenBatchUpdate : System.IDisposable
    {
        public byte[] size;
        public LinkedList<BitmapPartStruct> BitmapPartList;
        public LinkedList<MouseBoardDataStruct> MouseBoardList;

        public void Dispose()
        {
            ClearList();
            System.GC.SuppressFinalize(this);
        }
        public void AddToBitmapPart(BitmapPartStruct bp)
        {
            if (BitmapPartList == null)
                BitmapPartList = new LinkedList<BitmapPartStruct>();
            BitmapPartList.AddLast(bp);
        }

        public void ClearList()
        {
            size = null;

            Utils.SafeClear(ref BitmapPartList);
            Utils.SafeClear(ref MouseBoardList);
        }

        /// <summary>
        /// Empty only when all three fields are null, so an allocated but empty list still counts
        /// as content.
        /// </summary>
        public bool IsEmpty()
        {
            return (MouseBoardList == null && size == null && BitmapPartList == null);
        }
    }
}
