/*
 * Sends framed chat records over a loopback TCP pair and checks they come back whole and in order.
 * One SingleSocket sends two records built with PutBuffer, and the other cuts its stream into
 * frames and hands each frame with its token to a callback that feeds a BlockingCollection. The
 * test takes each frame within 10 s and parses it again with GetBuffer, field by field.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LansaLin.Sock;
using Xunit;

namespace LansaLin.Tests
{
    public class MultiSocketTests
    {
        /// <summary>
        /// A chat record framed by PutBuffer, sent through one SingleSocket and cut back into frames
        /// by the other; the long text makes a frame span several reads.
        /// </summary>
        [Fact]
        public void ChatFramesArriveWholeAndInOrder()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var ep = (IPEndPoint)listener.LocalEndpoint;
            var received = new BlockingCollection<Tuple<TOKEN_ID, byte[]>>();
            string longText = new string('가', 10000);

            using (var client = new SingleSocket<SimpleSendQueue>("client", ep, e => { }, (t, b) => { }))
            using (var server = new SingleSocket<SimpleSendQueue>("server", listener.AcceptSocket(), e => { }, (t, b) => received.Add(Tuple.Create(t, b))))
            {
                // Only the server side receives; the client's callbacks ignore everything.
                server.StartReceive();
                client.SendQueue.Enqueue(ChatFrame(7, longText));
                client.SendQueue.Enqueue(ChatFrame(8, "hello"));

                foreach (var expected in new[] { Tuple.Create(7u, longText), Tuple.Create(8u, "hello") })
                {
                    Tuple<TOKEN_ID, byte[]> frame;
                    Assert.True(received.TryTake(out frame, 10000));
                    Assert.Equal(TOKEN_ID.CHAT, frame.Item1);
                    var gb = new GetBuffer(frame.Item2);
                    Assert.Equal(CHAT_PACKET_CODE.CHAT, (CHAT_PACKET_CODE)gb.Get16u());
                    Assert.Equal(expected.Item1, gb.Get32u());
                    Assert.Equal(expected.Item2, gb.GetStr16());
                    Assert.Equal(CHAT_PACKET_CODE.END, (CHAT_PACKET_CODE)gb.Get16u());
                    // Remain of 0 means the frame has no bytes beyond END.
                    Assert.Equal(0, gb.Remain);
                }
            }
            listener.Stop();
        }

        static byte[] ChatFrame(uint key, string text)
        {
            var pb = new PutBuffer();
            pb.Put16((ushort)CHAT_PACKET_CODE.CHAT);
            pb.Put32(key);
            pb.PutStr16(text);
            pb.Put16((ushort)CHAT_PACKET_CODE.END);
            // ToByteArray frames the payload together with the CHAT token, which the receiver
            // hands back as frame.Item1.
            return pb.ToByteArray(TOKEN_ID.CHAT);
        }
    }
}
