/*
 * Starts a StandInServer and connects UIClient instances over loopback to check chat delivery and
 * login rejection. Join logs in through the root server first, then starts the lecture client with
 * the session credential and endpoint it got back, and returns once that client has seen its own
 * USER_INFO record. WaitFor polls GetChats every 20 ms for up to 10 seconds and throws
 * TimeoutException when nothing matches.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using LansaLin.Client;
using LansaLin.ServerTools;
using LectureServer;
using Xunit;

namespace LansaLin.Tests
{
    public class LectureServerTests
    {
        [Fact]
        public void ChatOfOneClientReachesTheOther()
        {
            using (var server = new StandInServer(0, 0))
            using (var teacher = Join(server, "kim", "Kim", USER_LEVEL_CODE.TEACHER))
            using (var student = Join(server, "lee", "Lee", USER_LEVEL_CODE.STUDENT))
            {
                teacher.SendChat("안녕하세요");
                var chat = WaitFor(student, o => o.type == CHAT_OUTPUT_CODE.CHAT);
                Assert.Equal("안녕하세요", chat.msg);
                // The chat record carries the sender's user key.
                Assert.Equal(teacher.MyUserKey, chat.UserKey);
            }
        }

        [Fact]
        public void WrongCredentialEndsInLoginFailed()
        {
            using (var server = new StandInServer(0, 0))
            using (var client = new UIClient("lee", "not-given", new IPEndPoint(IPAddress.Loopback, server.LecturePort)))
            {
                client.Start();
                var exit = WaitFor(client, o => o.type == CHAT_OUTPUT_CODE.EXIT);
                Assert.Equal(LANSALIN_ERROR_CODE.DB_WRONG_USER_PASSWORD, exit.msg);
            }
        }

        /// <summary>Root login, then the lecture login with the credential it gave.</summary>
        internal static UIClient Join(StandInServer server, string id, string nickName, USER_LEVEL_CODE level)
        {
            RootClient4ClientUser.ConnectionStruct conn;
            using (var root = new RootClient4ClientUser(new IPEndPoint(IPAddress.Loopback, server.RootPort)))
                conn = root.UserLogin4Rent(id, "", (int)level, nickName, "demo", 7, "강의");
            // The root login must report teacher status exactly when the teacher level was
            // requested.
            Assert.Equal(level == USER_LEVEL_CODE.TEACHER, conn.IsTeacher);
            var client = new UIClient(id, conn.SessionCredential, conn.ep);
            client.Start();
            WaitFor(client, o => o.type == CHAT_OUTPUT_CODE.USER_INFO && o.UserKey == client.MyUserKey);
            return client;
        }

        private static ChatOutputStruct WaitFor(UIClient client, Func<ChatOutputStruct, bool> match)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                // A null from GetChats is treated as no records yet.
                var found = client.GetChats()?.FirstOrDefault(match);
                if (found != null) return found;
                Thread.Sleep(20);
            }
            throw new TimeoutException();
        }
    }
}
