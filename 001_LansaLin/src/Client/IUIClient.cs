using System;
using System.Collections.Generic;
using LansaLin.Screen;

namespace LansaLin.Client
{
    /// <summary>
    /// The client as the windows use it (ClientVar.myClient): live lecture, recording or sample.
    /// </summary>
    internal interface IUIClient : IDisposable
    {
        bool IsReady { get; }
        uint MyUserKey { get; }
        string MyUserAlias { get; }
        string LectureTitle { get; }
        string TeacherAlias { get; }
        LectureInfoStruct LectureInfo { get; }
        bool MutedAll { get; }
        bool AmICaster { get; }
        TimeSpan MyOnAirTime { get; }
        ClientUserStruct FindUser(uint UserKey);
        string GetUserAlias(uint UserKey);
        USER_LEVEL_CODE GetUserLevel(uint UserKey);
        bool GetUserMuted(uint UserKey);
        bool IsUserCaster(uint UserKey);
        LinkedList<ChatOutputStruct> GetChats();
        void SendCommand(CHAT_COMMAND cmd, string arg = null);
        Grabber GetGrabber();
        AudioVideoOutStruct GetAudioVideoOut(ushort CasterPos);
        bool Need2Decode { get; }
        void Request2DecodeScreenOut();
        BitmapOutStruct GetScreenOut(bool force);
        int VodPlayLength { get; }
        int VodPlayFullLength { get; }
        int VodPlayBackTime { get; set; }
        float VodPlaySpeed { get; set; }
    }
}
