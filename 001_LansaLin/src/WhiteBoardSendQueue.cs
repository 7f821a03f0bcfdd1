/*
 * Holds whiteboard packets in order and coalesces consecutive MOUSE_MOVE packets so only the
 * latest unsent one is kept. myLastAddedCode records the code of the last queued item and
 * myLastActionCode the last code that was not a move. PendingBytes tracks the byte[] payload total
 * for the sender's reliable budget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LansaLin.Screen;

namespace LansaLin
{
    /// <summary>
    /// ホワイトボードの差分送信クラス
    /// </summary>
    /// <typeparam name="T">データ（たぶんbyte[]のこと）</typeparam>
    internal class WhiteBoardSendQueue<T>
    {
        private LinkedList<T> myQueue;
        private PACKET.WHITEBOARD_CODE myLastActionCode;
        private PACKET.WHITEBOARD_CODE myLastAddedCode;

        /// <summary>Total payload bytes currently queued.</summary>
        public long PendingBytes { get; private set; }

        /// <summary>
        /// Only byte[] items have a size; any other T counts as zero.
        /// </summary>
        private static int PayloadSize(T item)
        {
            byte[] bytes = item as byte[];
            return bytes == null ? 0 : bytes.Length;
        }

        public WhiteBoardSendQueue()
        {
            myQueue = new LinkedList<T>();
            myLastActionCode = PACKET.WHITEBOARD_CODE.INVALID;
            myLastAddedCode = PACKET.WHITEBOARD_CODE.INVALID;
        }

        /// <summary>
        /// ホワイトボードを初期化する
        /// </summary>
        public void Clear()
        {
            myQueue.Clear();
            PendingBytes = 0;
            myLastActionCode = PACKET.WHITEBOARD_CODE.INVALID;
            myLastAddedCode = PACKET.WHITEBOARD_CODE.INVALID;
        }

        /// <summary>
        /// キューに追加
        /// </summary>
        /// <param name="wbcode">WhiteBoardコード</param>
        /// <param name="item">データ（ただしbyte[])</param>
        public void Enqueue(PACKET.WHITEBOARD_CODE wbcode,T item)
        {
            bool Replaceable;
            switch (wbcode) {
            case PACKET.WHITEBOARD_CODE.CLEAR_WHITEBOARD:
                myQueue.Clear();
                PendingBytes = 0;
                myLastActionCode = PACKET.WHITEBOARD_CODE.INVALID;
                myLastAddedCode = PACKET.WHITEBOARD_CODE.INVALID;
                Replaceable = false;
                break;
            case PACKET.WHITEBOARD_CODE.UNDO_WHITEBOARD:
            case PACKET.WHITEBOARD_CODE.MOUSE_UP:
            case PACKET.WHITEBOARD_CODE.ADD_TEXT_LINE:
                Replaceable = false;
                break;
            case PACKET.WHITEBOARD_CODE.MOUSE_MOVE:
                // A move can replace the queued move unless the last non-move code was
                // MOUSE_DOWN_FOLLOW. For example, after MOUSE_UP, moves a then b leave only b
                // queued.
                Replaceable = myLastActionCode != PACKET.WHITEBOARD_CODE.MOUSE_DOWN_FOLLOW;
                break;
            default:
                Replaceable = false;
                break;
            }

            // A default item is dropped after the code is processed, so a CLEAR with no payload
            // still empties the queue.
            if (object.Equals(default(T), item)) {
                return;
            }
			// まだ送っていないDrag中のMOUSE_MOVEなら置き換え
			if (Replaceable && myQueue.Count > 0 && myLastAddedCode == wbcode) {
				PendingBytes -= PayloadSize(myQueue.Last.Value);
				myQueue.Last.Value = item;
				PendingBytes += PayloadSize(item);
			} else {
				myQueue.AddLast(item);
				PendingBytes += PayloadSize(item);
				myLastAddedCode = wbcode;
			}
			// MOVE_MOVEが連続でくるときは、DOWN->UPの動きをしていないので、置き換え不要
			if (wbcode != PACKET.WHITEBOARD_CODE.MOUSE_MOVE)
				myLastActionCode = wbcode;
        }

        /// <summary>
        /// キューから取得する
        /// </summary>
        public T Dequeue()
        {
            // Returns default(T) when the queue is empty.
            if (myQueue.Count > 0) {
                T ret = myQueue.First.Value;
                myQueue.RemoveFirst();
                PendingBytes -= PayloadSize(ret);
                return ret;
            }
            return default(T);
        }

        public int Count
        {
            get
            {
                return myQueue.Count;
            }
        }

        public T[] ToArray()
        {
            T[] ret = myQueue.ToArray();
            return ret;
        }
    }
}
