/*
 * A FIFO send queue of whole byte arrays. Enqueue adds a packet under the base lock and then
 * triggers a send, and _Dequeue gives out one packet at a time, or null when the queue is empty.
 */
using System.Collections.Generic;

namespace LansaLin.Sock
{
	internal class SimpleSendQueue : BaseSendQueue<SimpleSendQueue>
	{
		Queue<byte[]> myQueue;

		public SimpleSendQueue()
			: base()
		{
			myQueue = new Queue<byte[]>();
		}

		protected override void ClearAll()
		{
			myQueue.Clear();
		}

		protected override BufferStruct _Dequeue()
		{
			if (myQueue.Count == 0) 
				return null;
			byte[] bytes = myQueue.Dequeue();
			return new BufferStruct(bytes);
		}

		public void Enqueue(byte[] bytes)
		{
			lock(LOCK_OBJ)
			{
				myQueue.Enqueue(bytes);
			}
			InvokeSend();
		}
	}
}
